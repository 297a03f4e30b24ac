// Stand-in for the Extended.Wpf.Toolkit (Xceed) namespace, whose package is not served here.
// VM_Main.cs and VM_PrefrenceGroup.cs import the namespace but use no type of it.
namespace Xceed.Wpf.Toolkit
{
}
