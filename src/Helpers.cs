// Director.cs imports this namespace; nothing lives in it.
namespace Helpers { }
