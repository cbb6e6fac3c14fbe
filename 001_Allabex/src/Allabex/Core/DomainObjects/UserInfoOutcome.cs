using System;

namespace Allabex.Core.DomainObjects
{
    /// <summary>
    /// Корреспондент и счета пользователя.
    /// </summary>
    [Serializable]
    public class UserInfoOutcome : RelationalOutcome
    {
    }
}
