/*
 * Kinds of change a data store event can report, including a full populate.
 */
namespace Common
{
    public enum DataStoreEventArgsType
    {
        Add,
        Remove, 
        Update, 
        Populate
    }
}
