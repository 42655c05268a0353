/*
 * Parameters of a draggable wrapper: its payload and its rendered content.
 */
using Microsoft.AspNetCore.Components;

namespace ValdaDex.Shared
{
    public partial class Draggable<T>
    {
        [Parameter] public T Data { get; set; }
        [Parameter] public RenderFragment ChildContent { get; set; }
    }
}
