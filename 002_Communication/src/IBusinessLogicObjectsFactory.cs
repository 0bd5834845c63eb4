namespace Communication
{
    /// <summary>
    /// The source of the business logic objects that AppCore is given with its other factories
    /// (AppBase is all of them). HubManager builds them for each session, so no member is called.
    /// </summary>
    public interface IBusinessLogicObjectsFactory
    {
    }
}
