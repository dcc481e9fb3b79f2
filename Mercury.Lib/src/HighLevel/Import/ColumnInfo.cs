namespace Mercury.Lib.HighLevel.Import
{
    /// <summary>
    /// Describes one column read in during import. By default nothing is ignored and both texts are
    /// null.
    /// </summary>
    public class ColumnInfo
    {
        public string HeaderText { get; set; }
        public string UnitText { get; set; }

        //if we should skip importing this column
        public bool IsIgnore { get; set; }

        public ColumnInfo()
        {
        }
    }
}
