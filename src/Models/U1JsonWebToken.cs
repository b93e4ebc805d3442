namespace EVSANO.Security.Models
{
    /// <summary>
    /// Response returned on sign-in, sign-up and refresh; Expires holds the lifetime in seconds.
    /// </summary>
    public class U1JsonWebToken
    {
        /// <summary>
        /// Id пользователя
        /// </summary>
        public string Id { get; set; }
        /// <summary>
        /// Роли пользователя разделенные запятой
        /// </summary>
        public string Roles { get; set; }
        /// <summary>
        /// Токен
        /// </summary>
        public string AccessToken { get; set; }
        /// <summary>
        /// Refresh токен
        /// </summary>
        public string RefreshToken { get; set; }
        /// <summary>
        /// Длительность действия токена
        /// </summary>
        public long Expires { get; set; }
    }
}
