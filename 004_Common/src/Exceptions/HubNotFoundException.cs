/*
 * Exception subclass with only a parameterless constructor; it adds no message and no fields.
 */
namespace Common.Exceptions
{
    using System;

    public class HubNotFoundException : Exception
    {
        public HubNotFoundException()
        {
        }
    }
}
