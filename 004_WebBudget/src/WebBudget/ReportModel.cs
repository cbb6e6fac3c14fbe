/*
 * Holds the data for rendering a report form as public fields only, with no behavior. These are
 * strings for link, dates, object code, users, variant, title and mode, and flags for admin, base,
 * system and owner status. Lists hold controls, system controls, Otbors, trees, groups, queries,
 * variants and toolbar items, plus a grid model and a SummaryDocument.
 */
using System.Collections.Generic;
using System.Web;
using Allabex.ReportProject;
using static WebBudget.ExtToolBar;
using ExtJSPattern;
using Allabex.Meta.DomainObjects;

namespace WebBudget
{
    public class ReportModel
    {
        public string Link;
        public string CurrData;
        public string BeginData;
        public string EndData;
        public string ObjCode;
        public string SaveUser;
        public string CurrUser;
        public string TreeJSON;
        public string VariantName;
        public string ActiveVariant;
        public string Title;
        public string StrGroupData;
        public string TargetCodeOnExecSQ;
        public string Mode;
        public bool IsAdmin;
        public bool IsBase;
        public bool IsSystem;
        public bool IsOwner;
        public bool ShotForm;
        public List<ReportCommonControl> Controls;
        public List<ReportSystemControls> SysControls;
        public List<ReportOtbor> Otbors;
        public List<ReportTree> Trees;
        public List<string> TreesJSON;
        public List<ReportsGroup> Groups;
        public List<ReportSquery> Squerys;
        public List<ReportVariant> Variants;
        public List<ExtItemTB> TbItems;
        public ExtGridModel GroupModel;
        public SummaryDocument SummaryDocument;
    }
}
