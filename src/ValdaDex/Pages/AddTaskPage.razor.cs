/*
 * Edits a Planner task inside a Radzen dialog. The caller passes a PlannerTask as the model, and
 * the form binds its title and due date directly to that object. The dialog closes with the same
 * object on Save or with null on Cancel. OnInitialized runs before the first render and fills in a
 * default due date, so the date editor does not open empty when the task has none. Saving goes
 * through the template form's validation first, so Close(model) is reached only once the
 * required-title check passes.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using ZenleRen365.Shared;
using ValdaDex;
using Radzen;
using Radzen.Blazor;
using Microsoft.Graph;
using Microsoft.Graph.Models;
using System.Linq.Expressions;

namespace ValdaDex.Pages
{
    public class AddTaskPage : ComponentBase
    {
        /// <summary>
        /// Must be set by the caller: OnInitialized reads it without a null check, and every edit
        /// is written straight onto this instance.
        /// </summary>
        [Parameter]
        public PlannerTask model { get; set; }
        [Inject]
        IStringLocalizer<zenleRen365Strings> Loc { get; set; }
        [Inject]
        DialogService DialogService { get; set; }

        [Inject]
        GraphServiceClient _graph { get; set; }

        protected override void OnInitialized()
        {
            // Only a missing date is replaced, so a task opened with an existing due date keeps
            // it.
            if (!model.DueDateTime.HasValue)
            {
                // Example: opened at 10:00 local time on a Monday, the default becomes 10:00 the
                // following Monday. It carries the machine's local UTC offset because DateTime.Now
                // is of local kind.
                model.DueDateTime = new DateTimeOffset(DateTime.Now.AddDays(7));
            }
        }
        /// <summary>
        /// The form calls this only after validation passes; whoever awaits the dialog receives the
        /// edited task as its result.
        /// </summary>
        void OnSubmit(PlannerTask model)
        {
            DialogService.Close(model);
        }

        /// <summary>
        /// A null result lets the caller tell cancel apart from save. Edits already typed remain on
        /// the model object, because the bindings write to it directly.
        /// </summary>
        void OnCancel()
        {
            DialogService.Close(null);
        }

        /// <summary>
        /// Sequence numbers are fixed literals so that Blazor's diff can match frames between
        /// renders. Keep each one unique and unchanged when editing this tree.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<RadzenTemplateForm<PlannerTask>>(0);
            builder.AddAttribute(1, "Data", model);
            builder.AddAttribute(2, "Submit", EventCallback.Factory.Create<PlannerTask>(this, OnSubmit));
            builder.AddAttribute(3, "ChildContent", (RenderFragment<EditContext>)(context => form =>
            {
                form.OpenElement(4, "div");
                form.AddAttribute(5, "class", "row");
                form.AddAttribute(6, "style", "margin-bottom: 16px");
                form.OpenElement(7, "div");
                form.AddAttribute(8, "class", "col-3");
                form.OpenComponent<RadzenLabel>(9);
                form.AddAttribute(10, "Text", Loc["TaskName"].Value);
                form.CloseComponent();
                form.CloseElement();
                form.AddMarkupContent(11, "\n    ");
                form.OpenElement(12, "div");
                form.AddAttribute(13, "class", "col-9");
                form.OpenComponent<RadzenTextArea>(14);
                // The name "Title" is what the required validator's Component attribute refers to,
                // so renaming one without the other unlinks the check.
                form.AddAttribute(15, "Name", "Title");
                form.AddAttribute(16, "Style", "width:100%;");
                form.AddAttribute(17, "Value", model.Title);
                form.AddAttribute(18, "ValueChanged", EventCallback.Factory.Create<string>(this, value => model.Title = value));
                // ValueExpression identifies the bound field to the form's EditContext, which
                // validation uses to track this input.
                form.AddAttribute(19, "ValueExpression", (Expression<Func<string>>)(() => model.Title));
                form.CloseComponent();
                form.AddMarkupContent(20, "\n        ");
                form.OpenComponent<RadzenRequiredValidator>(21);
                form.AddAttribute(22, "Text", Loc["TaskNameisRequired"].Value);
                form.AddAttribute(23, "Component", "Title");
                form.CloseComponent();
                form.CloseElement();
                form.CloseElement();
                form.AddMarkupContent(24, "\n");
                form.OpenElement(25, "div");
                form.AddAttribute(26, "class", "row");
                form.AddAttribute(27, "style", "margin-bottom: 16px");
                form.OpenElement(28, "div");
                form.AddAttribute(29, "class", "col-3");
                form.OpenComponent<RadzenLabel>(30);
                form.AddAttribute(31, "Text", Loc["DueDate"].Value);
                form.CloseComponent();
                form.CloseElement();
                form.AddMarkupContent(32, "\n    ");
                form.OpenElement(33, "div");
                form.AddAttribute(34, "class", "col-9");
                // Nullable DateTimeOffset matches the type of DueDateTime, so the value binds
                // without conversion. Date input mode shows a date-only picker.
                form.OpenComponent<Blazorise.DateEdit<DateTimeOffset?>>(35);
                form.AddAttribute(36, "InputMode", Blazorise.DateInputMode.Date);
                form.AddAttribute(37, "style", "width:100%;");
                form.AddAttribute(38, "Date", model.DueDateTime);
                form.AddAttribute(39, "DateChanged", EventCallback.Factory.Create<DateTimeOffset?>(this, value => model.DueDateTime = value));
                form.AddAttribute(40, "DateExpression", (Expression<Func<DateTimeOffset?>>)(() => model.DueDateTime));
                form.CloseComponent();
                form.CloseElement();
                form.CloseElement();
                form.AddMarkupContent(41, "\n");
                form.OpenElement(42, "div");
                form.AddAttribute(43, "class", "row");
                form.OpenElement(44, "div");
                form.AddAttribute(45, "class", "col-md-3");
                form.OpenComponent<RadzenButton>(46);
                // This is a plain Button rather than Submit, so cancelling closes the dialog
                // without running form validation.
                form.AddAttribute(47, "ButtonType", Radzen.ButtonType.Button);
                form.AddAttribute(48, "Text", Loc["Cancel"].Value);
                form.AddAttribute(49, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, args => OnCancel()));
                form.CloseComponent();
                form.CloseElement();
                form.AddMarkupContent(50, "\n    ");
                form.OpenElement(51, "div");
                form.AddAttribute(52, "class", "col-9");
                form.OpenComponent<RadzenButton>(53);
                form.AddAttribute(54, "style", "float:right;");
                // A Submit button triggers the form's validation and then its Submit callback,
                // OnSubmit.
                form.AddAttribute(55, "ButtonType", Radzen.ButtonType.Submit);
                form.AddAttribute(56, "Text", Loc["Save"].Value);
                form.CloseComponent();
                form.CloseElement();
                form.CloseElement();
            }));
            builder.CloseComponent();
        }
    }
}
