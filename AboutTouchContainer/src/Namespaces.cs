// A namespace that App.xaml.cs imports but takes no type from.
namespace AboutTouchContainer.Common
{
}
