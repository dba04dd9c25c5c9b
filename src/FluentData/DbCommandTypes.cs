/*
 * Names three database command kinds, each with a fixed numeric value.
 */
namespace FluentData
{
    public enum DbCommandTypes
    {
        Text = 1,
        StoredProcedure = 4,
        TableDirect = 512,
    }
}
