/*
 * Backs a dialog form. Submit closes the dialog with the entered text, and Cancel closes it with
 * null, so the caller can tell the two apart.
 */
using Radzen;
using Microsoft.Extensions.Localization;
using ZenleRen365.Shared;
using Microsoft.AspNetCore.Components;

namespace ValdaDex.Pages
{
    public partial class AddBucketPage
    {
        [Inject]
        private IStringLocalizer<ZenleRen365.Shared.zenleRen365Strings> Loc { get; set; }
        [Inject]
        private DialogService DialogService { get; set; }
        [Parameter]
        public string model { get; set; } = "";
        private void OnSubmit()
        {
            DialogService.Close(this.model);
        }
        private void Cancel()
        {
            DialogService.Close(null);
        }
    }
}
