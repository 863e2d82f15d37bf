// Namespaces that files import but take nothing from; declared so those using lines resolve.

namespace Acr.UserDialogs
{
}

namespace Galmeza.Utilities
{
}

namespace Telranix.Utilities
{
}

namespace Telranix.XLabsExtensions
{
}

namespace ParentConnectionMobile.Pages
{
}

