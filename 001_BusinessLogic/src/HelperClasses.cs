// The app imports this namespace; it holds no types of its own.
namespace BusinessLogic.HelperClasses
{
}
