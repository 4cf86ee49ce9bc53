/*
 * A dataset's cells, together with the version stamp that comes with them.
 */
using System.Collections.Generic;

namespace Teldetia.Client.Models
{
    public class DatasetSheetDTO
    {
        public long VersionStamp { get; set; }
        public List<DatasetSheetCellDTO> DatasetSheetCells { get; set; }
    }
}
