namespace pelneza.Models
{
    /// <summary>
    /// 用户信息: the signed-in user's details as the server sends them.
    /// </summary>
    public class UserInfo
    {
        public string NickName { get; set; }

        /// <summary>
        /// Address of the user's head picture.
        /// </summary>
        public string HeadImgUrl { get; set; }

        /// <summary>
        /// True until the user has bought a plan; PayWindow offers new users their own price.
        /// </summary>
        public bool NewUser { get; set; }

        /// <summary>
        /// The plan the user holds and what is left of it.
        /// </summary>
        public ComboInfo Combo { get; set; }
    }
}
