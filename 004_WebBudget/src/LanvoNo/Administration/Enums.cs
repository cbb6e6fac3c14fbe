namespace LanvoNo.Administration {
  /// <summary>
  /// Перечисления режимов процедур регистрации пользователей.
  /// </summary>
  public abstract class Enums {
    /// <summary>
    /// Режим смены пароля (@nMode процедуры GZW_USER_REGISTER): пароль сменен администратором,
    /// сообщение о нем владельцу не показывается.
    /// </summary>
    public enum MsgState {
      hideFromOwner = 1
    }
  }
}
