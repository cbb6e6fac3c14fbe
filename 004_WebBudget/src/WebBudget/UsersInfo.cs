using System.Data;
using Allabex.Core.Data;
using Allabex.Core.Data.Client;
using Allabex.Core.DomainObjects;
using Allabex.Core.Utils;
using Allabex.Meta.DomainObjects;
using Allabex.Meta.DomainObjects.Adapters;


using Allabex.Core.Logging;
using Allabex.Core.DomainObjects.Settings;
using Allabex.Meta.ReportGenerator.Service;
using Allabex.Core.DomainObjects.Adapters;
using System.ServiceModel;
using Allabex.WCF.UploadService.Client;
using System.ServiceModel.Channels;
using Allabex.Webservice;
using Allabex.WCF.Common;
using System.Linq.Expressions;
using System.Security.Cryptography;
using ExtJSPattern;
using WebBudget;
using Allabex.Core.EOD.Models;
using Allabex.Budget.DomainObjects;

namespace WebBudget {
    /// <summary>
    /// Класс USERINFO
    /// </summary>
    public class UsersInfo {
        /// <summary>
        /// Имеет ли доступ к единственной записи
        /// </summary>
        public bool IsNoneRel { get; set; }
        /// <summary>
        /// Имеет ли доступ к налвию администратора в системе
        /// </summary>
        public bool IsAdmin { get; set; }
        /// <summary>
        /// Имя пользвателя
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Уникальный номер корреспондета
        /// </summary>
        public string Corr { get; set; }
        /// <summary>
        /// Имя корреспондета
        /// </summary>
        public string CorrName { get; set; }
        /// <summary>
        /// Уникальный счет
        /// </summary>
        public string account { get; set; }
        /// <summary>
        /// Закрытй счет в мини-сводке можно изменить
        /// </summary>
        public string caccount { get; set; }
        /// <summary>
        /// Полная информация о строке пользователя
        /// </summary>
        public DataRow rowInfo { get; set; }
    }
}
