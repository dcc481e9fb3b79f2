namespace Mercury.Lib.HighLevel.Export
{
    /// <summary>
    /// Unit of a depth-based LAS log; the name is written to the file as the index unit.
    /// </summary>
    public enum DepthUnit
    {
        M,
        F
    }

    /// <summary>
    /// Direction of a depth log.
    /// </summary>
    public enum DepthDirection
    {
        DOWN
    }

    /// <summary>
    /// Unit of a time-based LAS log; the name is written to the file as the index unit.
    /// </summary>
    public enum LASTimeUnit
    {
        S
    }

    /// <summary>
    /// Separator between the values of a LAS row; the name is written to the DLM line.
    /// </summary>
    public enum DelimitedChar
    {
        SPACE,
        TAB,
        COMMA
    }
}
