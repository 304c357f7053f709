// Stand-in of framework namespaces that the app imports with `using` but takes no type from.
namespace System.Windows.Documents { internal static class Namespace { } }
namespace System.Windows.Media.Animation { internal static class Namespace { } }
namespace System.Windows.Ink { internal static class Namespace { } }
namespace System.Windows.Resources { internal static class Namespace { } }
namespace System.ServiceModel.Web { internal static class Namespace { } }
namespace Microsoft.Phone.Info { internal static class Namespace { } }
namespace Microsoft.Phone.Net.NetworkInformation { internal static class Namespace { } }
namespace Microsoft.Phone.Controls.Maps.Platform { internal static class Namespace { } }
