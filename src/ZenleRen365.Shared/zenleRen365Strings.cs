namespace ZenleRen365.Shared
{
    /// <summary>Marker type of the app's strings: IStringLocalizer&lt;zenleRen365Strings&gt; reads zenleRen365Strings.resx</summary>
    public class zenleRen365Strings
    {
    }
}
