/*
 * CommandContainerFactory stamps each new command with a fresh Guid, while CommandFactory hands
 * out entity factories, choosing the v10 or v1._0 implementation for each kind of entity.
 */
using System.Text;
using Common.Factories.Interfaces;
using Common.Factories.v1._0;
using Common.Factories.v10;

namespace Common
{
    public static class CommandContainerFactory
    {
        public static ICommandContainer Create(string command, Encoding currentEncoding)
        {
            return new CommandContainer(command, System.Guid.NewGuid(), currentEncoding);
        }
    }

    public static class CommandFactory
    {
        /// <summary>
        /// Every property get builds a new factory instance, so callers share no factory state
        /// between accesses.
        /// </summary>
        public static IComponentFactory Component { get { return new Factories.v10.ComponentFactory(); } }
        public static IZoneFactory Zone { get { return new ZoneFactory(); } }
        public static IHubFactory Hub { get { return new HubFactory(); } }
        public static IOverrideFactory Override { get { return new OverrideFactory(); } }
        public static IWeekProfileFactory WeekProfile { get { return new WeekProfileFactory(); } }
        public static IEncryptionFactory Encryption { get { return new Factories.v1._0.EncryptionFactory(); } }
    }
}
