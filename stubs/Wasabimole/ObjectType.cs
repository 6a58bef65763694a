// Stand-in for Wasabimole Inspector Navigator (an editor extension): the kind of object a history entry holds.
namespace Wasabimole.InspectorNavigator
{
    public enum ObjectType
    {
        Instance,
        Asset
    }
}
