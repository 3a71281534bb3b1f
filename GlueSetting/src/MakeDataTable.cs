using AboutUtil;
using AboutPlugin;

namespace GlueSetting
{
}
