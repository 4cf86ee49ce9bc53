/*
 * Carries one cell of a dataset sheet: its row, sheet and column numbers plus its text value.
 */
namespace Teldetia.Client.Models
{
    public class DatasetSheetCellDTO
    {
        public int DatasetRowID { get; set; }
        public int DatasetSheetID { get; set; }
        public int RowNO { get; set; }
        public int ColumnNo { get; set; }
        public string value { get; set; }
        /// <summary>
        /// Prefixes "A" to the column number, so ColumnNo 3 gives "A3".
        /// </summary>
        public string Column { get
            {
                return "A" + ColumnNo;
            } }
        public System.ValueType ValueType { get; set; }
    }
}
