namespace GameGlobals
{
    /// <summary>
    /// A delegate used for any sort of simple event, such as game pausing or loss, which doesn't
    /// require extra information.
    /// </summary>
    public delegate void NoArgsEvent();
}
