namespace MelveVo.Plugin.Misc.GoogleCustomerReviews
{
    /// <summary>
    /// https://developers.google.com/merchant/ratings/optin#opt-in_style
    /// To customize the opt-in styling, pass in the optional style parameter with a value of CENTER_DIALOG, BOTTOM_RIGHT_DIALOG, BOTTOM_LEFT_DIALOG, TOP_RIGHT_DIALOG, TOP_LEFT_DIALOG or BOTTOM_TRAY.
    /// </summary>
    public enum OptInStyle
    {
        /// <summary>
        /// Names match the listed style values character for character; keep upper case with
        /// underscores when adding or renaming members.
        /// </summary>
        CENTER_DIALOG,
        BOTTOM_RIGHT_DIALOG,
        BOTTOM_LEFT_DIALOG,
        TOP_RIGHT_DIALOG,
        TOP_LEFT_DIALOG,
        BOTTOM_TRAY
    }
}
