namespace Ton.Common
{
}

namespace Ton.Utils.Specialized.Dispatchers
{
}
