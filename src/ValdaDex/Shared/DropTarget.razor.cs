using Microsoft.AspNetCore.Components;

namespace ValdaDex.Shared
{
    public partial class DropTarget<T>
    {
        [Parameter] public Action<T> Drop { get; set; }
        [Parameter] public RenderFragment ChildContent { get; set; }

        /// <summary>Hands on what was dragged from a Draggable of the same type</summary>
        private void OnDrop()
        {
            if (DragDrop.Accepts(typeof(T).Name))
            {
                Drop?.Invoke((T)DragDrop.Data);
            }
        }
    }
}
