/*
 * Holds an immutable triple of data field name, key field name and alias for IDataCoordinates
 * consumers. All three values are set once in the constructor and exposed only through read-only
 * properties.
 */
namespace WebBudget
{
    public class DataCoord : IDataCoordinates
    {
        // Fields
        private string m_fieldData;
        private string m_fieldKey;
        private string m_alias;

        // Methods
        public DataCoord(string fieldData, string fieldKey, string alias)
        {
            this.m_fieldData = fieldData;
            this.m_fieldKey = fieldKey;
            this.m_alias = alias;
        }

        // Properties
        public string Alias
        {
            get
            {
                return this.m_alias;
            }
        }
        public string FieldData
        {
            get
            {
                return this.m_fieldData;
            }
        }
        public string FieldKey
        {
            get
            {
                return this.m_fieldKey;
            }
        }
    }
}
