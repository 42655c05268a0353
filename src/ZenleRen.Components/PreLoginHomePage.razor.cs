/*
 * Page whose code-behind only supplies the localizer for its markup's texts.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using ZenleRen365.Shared;

namespace ZenleRen.Components
{
    public partial class PreLoginHomePage
    {
        [Inject] private IStringLocalizer<zenleRen365Strings> Loc { get; set; }
    }
}
