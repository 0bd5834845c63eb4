// Namespaces that the sources import but that hold no types of their own.
namespace Common.Mapping
{
}

namespace Common.Interfaces.CommunicationEntities
{
}
