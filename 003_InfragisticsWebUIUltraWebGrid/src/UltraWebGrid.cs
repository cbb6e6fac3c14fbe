namespace Infragistics.WebUI.UltraWebGrid
{
	#region Using directives

	using System;
	using System.ComponentModel;
	using System.Linq;
	using System.Drawing.Design;
	using System.Drawing.Printing;
	using System.Web;
	using System.Globalization;
	using System.Security.Principal;
	using System.Security.Permissions;	
	using System.Resources;
	using System.Xml.Serialization;
	using Infragistics.WebUI.Shared;
	using Infragistics.WebUI.Misc;
	using Infragistics.WebUI.UltraWebGrid.Utilities;
	using Infragistics.WebUI.UltraWebGrid.UltraCalc;
	using Infragistics.WebUI.UltraWebGrid.Exporter;
    using Utilities;
	using System.Web.UI;
	using System.Web.UI.HtmlControls;
	using System.Web.UI.WebControls;
	using Infragistics.WebUI.Design;
	using Infragistics.WebUI.Util;
	using Infragistics.WebUI.Util.Serialization;
	using Infragistics.WebUI.WebControls;
	using Infragistics.WebUI.WebDataInput;
	using Infragistics.WebUI.UltraWebGrid.Auxiliary;
	using Infragistics.WebUI.CalcEngine;
	using System.Web.UI.Design;
    using System.Diagnostics.CodeAnalysis;
	#endregion // Using directives

	public partial class UltraWebGrid : BaseDataList, IPostBackDataHandler, IPostBackEventHandler, IUltraLicensedComponent, INamingContainer, IGetClientSideEvents, IPlugInConsumer, IProvideDesignTimeHtml, ICanEditNavBar
								, ISupportPresetSerialization, Infragistics.WebUI.CalcEngine.IUltraCalcParticipant, ICallbackEventHandler, IResolveStyles
								, Infragistics.WebUI.WebControls.IProvideImageDirectoryResolution
								, IXPathDataNavigable
								, ISmartCallbackRender, IProvideStyleSheet, IProvideAppStyling, IProvideDefaultStyles
	{
		#region CurrentFilters

		private void RehydrateCurrentFilters( string curFilters, UltraGridBand band )
		{
			// An empty post means there are no filters to restore.
			if ( IsNullOrEmpty( curFilters ) )
				return;
			else
			{
				// Split the filters by Char.ETX ('\3')
				//
				string [] rowsWithFilters = curFilters.Split( '\u0003' );
				bool afterFirstBand = false;
				ColumnFiltersCollection rowCFColCol		= null;

				// Set the filters on the correct CFC depending on whether AllRowsInBand
				// is set to the Band collection
				//
				if ( RowFilterMode.AllRowsInBand == band.RowFilterModeResolved )
					rowCFColCol = band.ColumnFilters;
				else if ( band.Index == 0 ) // No RowFilterMode on the Data Collection in Grid
					rowCFColCol = this.Rows.ColumnFilters;
				else			
				{
					if ( rowCFColCol == null )
						rowCFColCol = new ColumnFiltersCollection( );

					// The filters for a child band go into a fresh collection, which is attached
					// to the child rows after the loop.
					afterFirstBand = true;
				}

				for ( int i = 0; i < rowsWithFilters.Length; i++ )
				{
					// Split it using Char.ENQ ('\5') to get the filters on the row to filter
					//
					if ( rowsWithFilters[i].Length > 0 )
					{
						// A record that is empty, as after a trailing ETX, is skipped above.
						String [] oneFilter = rowsWithFilters[i].Split( '\u0005' );

						UltraGridColumn colFilteredOnByRow = this.ResolveColumnLevel( oneFilter[0] );

						// RowsCollection expects a band and a column
						// Need to ensure that the column resolved from Key thru ResolveColumnLevel
						// belongs to the band - we could possibly have the same key in another band.
						//
						if ( colFilteredOnByRow.Band == band )
						{
							// An existing filter for the column is reused, so repeated records for
							// one column add conditions to it.
							ColumnFilter colF = rowCFColCol.GetFilterByColumn( colFilteredOnByRow );
						
							// Only the first record for a column creates its filter.
							if ( colF == null )
								colF = rowCFColCol.Add( colFilteredOnByRow );
						
							// Fields are column key, operator code and compare value; a record
							// with fewer than three fields or a non-numeric code throws here. The
							// compare value starts as the posted string.
							FilterCondition fc = colF.FilterConditions.Add( (FilterComparisionOperator)int.Parse( oneFilter[1] ), oneFilter[2] );


							// If the DataType of the column is set, then convert the specified
							// filter type to the column's DataType.
							//
							if ( fc.ComparisonOperator != FilterComparisionOperator.All 
								&& fc.ComparisonOperator != FilterComparisionOperator.Empty 
								&& fc.ComparisonOperator != FilterComparisionOperator.NotEmpty 
								&& null != colFilteredOnByRow.DataType 
								&& colFilteredOnByRow.DataType.Length > 0 )
							{
								// This is null when the type name cannot be resolved, and the
								// value then stays a string.
								Type dataType = Type.GetType( colFilteredOnByRow.DataType );
									
								// The posted value is always a string, so string-typed columns
								// skip conversion.
								if ( null != dataType 
									&& null != oneFilter[2] 
									&& dataType != oneFilter[2].GetType( ) 
									&& TypeDescriptor.GetConverter( dataType )
										.CanConvertFrom( oneFilter[2].GetType( ) ) )
								{
									// If the conversion fails, the compare value stays the raw
									// string.
									try
									{
										// The invariant culture makes a posted "1.5" parse the
										// same whatever the server's culture is.
										fc.CompareValue = TypeDescriptor.GetConverter( dataType )
											.ConvertFrom( null, CultureInfo.InvariantCulture,
												oneFilter[2] );
									}
									catch ( Exception )
									{
									}
								}
							}
						}
					}
				}
				

				// Hack Alert
				//
				// The indexing is off by one as we have a dummy child band at
				// the rowstoexpand.

				if ( afterFirstBand )
				{
					UltraGridRow row = this.Rows[0];
					// Walks down the first child row once per entry after the first, so a
					// rowToExpand of length 3 ends at Rows[0].Rows[0].Rows[0].
					for ( int i=1; row != null && i < this.rowToExpand.Length; i++, row = row.Rows[0] )
						;

					// Filters for band other than the first one.
					//
					if ( row != null && rowCFColCol != null )
						row.Rows.setColumnFilters( rowCFColCol );
				}
			}
		}
		#endregion // CurrentFilters
    }
}
