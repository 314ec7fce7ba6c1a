namespace MelveVo.Plugin.Misc.GoogleCustomerReviews
{
    /// <summary>
    /// https://developers.google.com/merchant/ratings/badge#badge_positions_and_style
    /// With container
    /// {
    ///   position: "BOTTOM_RIGHT",
    /// }
    /// 
    /// With merchantCenterId
    ///  {
    ///   position: "BOTTOM_RIGHT",
    ///   merchantCenterId: 1234567,
    /// }
    /// 
    /// With container with margins
    ///  {
    ///    position: "BOTTOM_RIGHT",
    ///    merchantCenterId: 1234567,
    ///    badgeMargins: {
    ///      top: 20,
    ///      bottom: 0,
    ///      left: 0,
    ///      right: 20,
    ///      desktop_adjustment: 20
    ///    },
    ///    container: "js-optin-badge",
    /// } 
    /// </summary>
    public enum BadgePosition
    {
        /// <summary>
        /// Member names are spelled exactly like the position values in the badge options above, so
        /// renaming one changes the value it stands for.
        /// </summary>
        BOTTOM_RIGHT,
        BOTTOM_LEFT,
        INLINE
    }
}
