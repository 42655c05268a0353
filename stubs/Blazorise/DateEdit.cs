// Stand-in for Blazorise's DateEdit (Blazorise needs a paid licence): the members AddTaskPage uses, as a plain
// HTML date input bound to a DateTime or DateTimeOffset value.
using System.Globalization;
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Blazorise
{
    public enum DateInputMode
    {
        Date
    }

    public class DateEdit<TValue> : ComponentBase
    {
        [Parameter] public DateInputMode InputMode { get; set; }
        [Parameter] public TValue Date { get; set; }
        [Parameter] public EventCallback<TValue> DateChanged { get; set; }
        /// <summary>
        /// This stub accepts the parameter but never reads it, whereas Blazorise uses it to connect
        /// the field to its Validation component.
        /// </summary>
        [Parameter] public Expression<Func<TValue>> DateExpression { get; set; }
        [Parameter(CaptureUnmatchedValues = true)] public Dictionary<string, object> Attributes { get; set; }

        private const string Format = "yyyy-MM-dd";

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "input");
            builder.AddMultipleAttributes(1, Attributes);
            builder.AddAttribute(2, "type", "date");
            builder.AddAttribute(3, "value", Date switch
            {
                DateTimeOffset offset => offset.ToString(Format, CultureInfo.InvariantCulture),
                DateTime date => date.ToString(Format, CultureInfo.InvariantCulture),
                _ => ""
            });
            builder.AddAttribute(4, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnChange));
            builder.CloseElement();
        }

        private Task OnChange(ChangeEventArgs args)
        {
            object value = null;
            if (DateTime.TryParse(args.Value?.ToString(), CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
            {
                var type = Nullable.GetUnderlyingType(typeof(TValue)) ?? typeof(TValue);
                value = type == typeof(DateTimeOffset) ? new DateTimeOffset(date) : date;
            }
            Date = (TValue)value;
            return DateChanged.InvokeAsync(Date);
        }
    }
}
