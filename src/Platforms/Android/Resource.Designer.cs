namespace TelviRia
{
    public class Resource : _Microsoft.Android.Resource.Designer.ResourceConstant
    { }
}
