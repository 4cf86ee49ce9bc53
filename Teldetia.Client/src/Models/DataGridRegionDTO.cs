/*
 * Carries a grid region's settings: line, column and paging values, text, a list of column
 * definitions, a data set id, and position and size. Each property reads and writes its private
 * field directly, with no range or null checks. Text-style members come from the TextStyleContent
 * base.
 */
using System.Collections.Generic;

namespace Teldetia.Client.Models
{
    public class DataGridRegionDTO : TextStyleContent
    {
        private int DataGridRegionId;
        private double _dLineHeight;
        private double _dColumnWidth;
        private int _dNoOfLine;
        private double _dPagingDuration;
        private string textString;
        private List<DataGridColumn> _columns;
        private int _dataSetID;
        private double _height;
        private double _left;
        private double _top;
        private double _width;
       
        public int DataGridRegionID
        {
            get { return DataGridRegionId; }
            set { DataGridRegionId = value; }
        }
        public double DLineHeight { get { return _dLineHeight; } set { _dLineHeight = value; } }
        public double DcolumnWidth { get { return _dColumnWidth; } set { _dColumnWidth = value; } }
        public int DnoOfLine { get { return _dNoOfLine; } set { _dNoOfLine = value; } }
        public double DpagingDuration { get { return _dPagingDuration; } set { _dPagingDuration = value; } }
        /// <summary>
        /// Stays null until assigned.
        /// </summary>
        public string Text { get { return textString; } set { textString = value; } }

        /// <summary>
        /// Starts null; the setter keeps the caller's list reference, so later changes through
        /// either reference are seen by both.
        /// </summary>
        public List<DataGridColumn> columns { get { return _columns; } set { _columns = value; } }
        /// <summary>
        /// This id is held as given and checked against nothing here.
        /// </summary>
        public int dataSetID { get { return _dataSetID; } set { _dataSetID = value; } }
        public double height { get { return _height; } set { _height = value; } }
        public double left { get { return _left; } set { _left = value; } }
        public double top { get { return _top; } set { _top = value; } }
        public double width { get { return _width; } set { _width = value; } }
    }
}
