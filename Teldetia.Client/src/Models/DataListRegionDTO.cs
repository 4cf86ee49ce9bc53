/*
 * Carries a list region's settings: list layout values, text, a data set id, position and size,
 * column definitions, duration, source type, item count and update interval. Each property reads
 * and writes its private field directly, with no checks, and region members come from the
 * RegionContent base.
 */
using System.Collections.Generic;

namespace Teldetia.Client.Models
{
    public class DataListRegionDTO : RegionContent
    {
        private int DataListRegionId;
        private double _dlHeight;
        private int _dlNoOfLists;
        private int _dlOrientation;
        private double _dlTemplateDuration;
        private double _dlWidth;
        private string _text;
        private int _dataSetID;
        private double _height;
        private double _left;
        private double _top;
        private double _width;

        private List<DataListRegionColumn> _columns;
        private double _duration;
        private DataSourceType _type;
        private int _NoOfItem;
        private int _UpdateInterval;

        public int DataListRegionID { get { return DataListRegionId; } set { DataListRegionId = value; } }
        /// <summary>
        /// The DL-prefixed height and width are separate fields from height and width below, so
        /// setting one pair never changes the other.
        /// </summary>
        public double DLHeight { get { return _dlHeight; } set { _dlHeight = value; } }
        public int DLnoOfLists { get { return _dlNoOfLists; } set { _dlNoOfLists = value; } }
        public int DLorientation { get { return _dlOrientation; } set { _dlOrientation = value; } }
        /// <summary>
        /// Independent of duration, so both may hold different values at once.
        /// </summary>
        public double DLtemplateDuration { get { return _dlTemplateDuration; } set { _dlTemplateDuration = value; } }
        public double DLwidth { get { return _dlWidth; } set { _dlWidth = value; } }
        public string Text { get { return _text; } set { _text = value; } }
        public int dataSetID { get { return _dataSetID; } set { _dataSetID = value; } }
        public double height { get { return _height; } set { _height = value; } }
        public double left { get { return _left; } set { _left = value; } }
        public double top { get { return _top; } set { _top = value; } }
        public double width { get { return _width; } set { _width = value; } }
        /// <summary>
        /// Starts null, and the setter keeps the caller's list reference rather than a copy.
        /// </summary>
        public List<DataListRegionColumn> columns { get { return _columns; } set { _columns = value; } }
        public double duration { get { return _duration; } set { _duration = value; } }
        /// <summary>
        /// Defaults to the enum's zero value until assigned.
        /// </summary>
        public DataSourceType type { get { return _type; } set { _type = value; } }
        /// <summary>
        /// Numeric values here have no range checks, so zero or negative counts are kept as given.
        /// </summary>
        public int NoOfItem { get { return _NoOfItem; } set { _NoOfItem = value; } }

        public int UpdateInterval { get { return _UpdateInterval; } set { _UpdateInterval = value; } }

    }
}
