using AboutPlugin;
using AboutUtil;
using AboutWpf;
using GlueSetting.Dialogs;
using GlueSetting.UserControls;

namespace GlueSetting
{
}
