/// <summary>
/// Plugin message with a type and four string arguments, all empty by default; WeldetroRigidBody
/// and WeldetroWater put their JSON in arg1.
/// </summary>
public class PluginEvent
{
    public string type		= string.Empty;
    public string arg1		= string.Empty;
    public string arg2		= string.Empty;
    public string arg3		= string.Empty;
    public string arg4		= string.Empty;
}
