/*
 * Adds seven boolean fields to the About component's partial class; each is set per component
 * instance and starts false whenever a new instance is created.
 */
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using ValdaDex.Shared;

namespace ValdaDex.Pages
{
    public partial class About
    {
        bool showFAQ1 = false;
        bool showFAQ2 = false;
        bool showFAQ3 = false;
        bool showFAQ4 = false;
        bool showFAQ5 = false;
        bool showFAQ6 = false;
        bool showFAQ7 = false;
    }
}
