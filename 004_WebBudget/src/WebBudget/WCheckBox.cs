/*
 * Check box control that passes its DataRow to ControlTemplate and adds nothing of its own.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using WebBudget;

namespace WebBudget
{
  [Serializable]
  public class WCheckBox : ControlTemplate
      {
        public WCheckBox(DataRow dataRow)
          : base(dataRow)
        {
        }
    }
}
