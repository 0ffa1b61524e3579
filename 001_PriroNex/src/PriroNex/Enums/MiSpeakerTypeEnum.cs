namespace PriroNex
{
    /// <summary>How a data cell finds its value in a ranking grid: by the data type code of the column or by row and column.</summary>
    public enum MiSpeakerTypeEnum
    {
        FromDataType,
        FromRowColumn
    }
}
