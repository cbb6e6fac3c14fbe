using System.Data;
using Allabex.Core.Data;
using Allabex.Core.Utils.Logging;
using Allabex.Core.Utils.IO;
using Allabex.Core.Utils.DataAccess;
using Allabex.Core.Utils.Installation;
using Allabex.Core.Data.Client;
using Allabex.Core.DomainObjects;
using Allabex.Core.Utils.Serialization;
using Allabex.Meta.Data;
using Allabex.Core.Utils;
using Allabex.Core.Utils.Collections;
using Allabex.Meta.Commands;
using Allabex.Meta.DomainObjects;
using Allabex.Meta.DomainObjects.Adapters;
using Allabex.Meta.DomainObjects.DocumentPrinting;

using Allabex.Core.DomainObjects.CallerCheck;
using Allabex.Meta.Entities.CallerCheck;
using Allabex.Meta.DomainObjects.DocumentPrinting.Rtf;
using Allabex.Meta.DomainObjects.DocumentPrinting.MS;
using Allabex.Core.DomainObjects.Сonversion;

using Allabex.Core.Logging;
using Allabex.Core.Logging.Global;
using Allabex.Meta.Exchange;
using Allabex.Meta.Exchange.Attachments;
using Allabex.Meta.Exchange.MapReduce;
using Allabex.Meta.Exchange.MapReduce.QueryStates;
using Allabex.Meta.Exchange.MapReduce.Queries;
using Allabex.Core.DomainObjects.Settings;
using Allabex.Core.DomainObjects.Localization;
using Allabex.Core.Entities.License;
using Allabex.Core.Entities.Settings;
using Allabex.Core.EOD.DomainObjects;
using Allabex.Core.EOD.DomainObjects.Messaging;
using Allabex.Core.EOD.Entities;
using Allabex.Meta.EOD.DomainObjects;
using Allabex.Meta.EOD.DomainObjects.Adapters;
using Allabex.Meta.Entities.Attachments;
using Allabex.Meta.Entities.Localization;
using Allabex.Meta.Entities.PrintForm;
using Allabex.Meta.EOD.Messaging;
using Allabex.ReportProject;
using Allabex.Core.SCReportGenerator;
using Allabex.Meta.ReportGenerator.Service;
using Allabex.Core.BSO;
using Allabex.Core.BSO.Constructors;
using Allabex.Core.BSO.Constructors.DataAccess;
using Allabex.Core.BSO.Exceptions;
using Allabex.Core.BSO.Form;
using Allabex.Core.BSO.ViewModels;
using Allabex.Core.BSO.WorkProcess;
using Allabex.Core.ModelSys;
using Allabex.Core.ReportGenerator.Base;
using Allabex.Core.DomainObjects.Adapters;
using Allabex.Core.DomainObjects.SearchIndex;
using Allabex.ODataServices;
using Allabex.Core.CellModel;
using Allabex.Cell;
using Allabex.UploadServices.Common;
using Allabex.Uploading;
using System.ServiceModel;
using Allabex.WCF.UploadService.Client;
using System.ServiceModel.Channels;
using Allabex.Core.UploadServices;
using Allabex.Webservice;
using Allabex.WCF.UploadService.Common;
using Allabex.WCF.Common;
using Allabex.ExcelReportObjects;
using Allabex.Core.ExportObjects;
using Allabex.PublicInformation;
using CoreRestClient;
using System.Linq.Expressions;
using System.Security.Cryptography;
using Allabex.Core.DomainObjects.Settings.States;
using AdsModel;
using Allabex.Dss76.Library;
using Allabex.Commons.DomainObjects.Filters;
using Allabex.Core.DomainObjects.Hosting;
using Allabex.Core.DomainObjects.Hosting.Dispatching;
using Allabex.Core.DomainObjects.Hosting.Reserving;
using Allabex.Meta.DomainObjects.Hosting;
using Allabex.Meta.DomainObjects.HostingDispatch;
using Allabex.Core.DomainObjects.Hosting.Dispatching.Jobs;
using Allabex.Core.DomainObjects.Hosting.Dispatching.Jobs.CustomJobs;
using Allabex.Core.DomainObjects.Hosting.Dispatching.Messaging;
using Allabex.Core.DomainObjects.Prolongation;
using Allabex.Core.DomainObjects.SelfDestructor;
using Allabex.Meta.Entities.Military;
using Allabex.Meta.EOD.Entities;
using Allabex.Core.EOD.DomainObjects.Prolongation;
using Allabex.Exchange.Common;
using Allabex.Core.DomainObjects.BatchJob;
using Allabex.Core.DomainObjects.Messaging;
using Allabex.Meta.DomainObjects.Commands;
using Allabex.Meta.DomainObjects.Exchange;
using Allabex.Meta.DomainObjects.Exchange.Batches;
using Allabex.Meta.DomainObjects.Exchange.Batches.Rent;
using Allabex.Meta.DomainObjects.Exchange.DataPairs;
using Allabex.Meta.DomainObjects.Jobs;
using Allabex.Meta.Entities.Exchange.MapReduce.Remote;
using Allabex.Meta.Entities.Exchange.Queries;
using Allabex.Meta.Entities.Jobs;
using Allabex.Meta.Entities.JuridicalPersons;
using ExtJSPattern;
using WebBudget;
using Budget.LegacyStaff;
using Allabex.Core.DomainObjects.Hosting.Dispatching.Feedback;
using Allabex.Core.DomainObjects.Hosting.Dispatching.Feedback.Wrappers;
using Allabex.Core.Feedback;
using Allabex.Core.Feedback.SessionRecords;
using Allabex.Core.Feedback.Session;
using Allabex.Core.Feedback.Common;
using Allabex.Core.EOD.Models;
using Allabex.Core.EOD.Models.Messaging;
using Allabex.Meta.EOD.Models;
using Budget.DomainObjects;
using Allabex.Budget.DomainObjects;
using Allabex.Budget.EOD.DomainObjects.Reservations;
using Budget.EOD.DomainObjects;
using Allabex.Budget.EOD.DomainObjects;
using Allabex.Budget.EOD.Models;
using Allabex.Budget.EOD.Objects;
using Allabex.Core.DataAccess;
using Allabex.PaymentService.DataAccess;
using Allabex.Core.Exchange;
using Allabex.Core.SCReportGenerator.Compilation;
using Allabex.Core.SCReportGenerator.Compilation.DataSets;
using Allabex.Core.SCReportGenerator.Compilation.Layout;
using Allabex.WebBudget;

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
