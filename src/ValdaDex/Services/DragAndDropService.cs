/*
 * Remembers the current drag's payload and zone. Accepts lets a drop target check for an exact,
 * case-sensitive zone match.
 */
namespace ValdaDex.Services
{
    public class DragAndDropService
    {
        public object Data { get; set; }

        public string Zone { get; set; }
        public void StartDrag(object data, string zone)
        {
            this.Data = data;
            this.Zone = zone;
        }

        public bool Accepts(string zone)
        {
            return zone == this.Zone;
        }
    }
}
