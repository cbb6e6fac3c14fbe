using System;
using System.Data;
using System.Data.SqlClient;
using WebBudget;

namespace WebBudget
{
  /// <summary>
  /// Web control whose behaviour comes wholly from ControlTemplate built from the data row.
  /// </summary>
  [Serializable]
  public class WFileChooser : ControlTemplate
      {
        public WFileChooser(DataRow dataRow)
          : base(dataRow)
        {
        }
        
      }
}
