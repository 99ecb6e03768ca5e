using System;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Data;
using System.IO;
using System.Collections.Generic;

namespace Integration
{
    /// <summary>
    /// Result of a call: Ok when it succeeded, Error when it did not
    /// </summary>
    public enum IntegrationReturnCode { Ok, Error }

    /// <summary>
    /// Holds Key/Value data
    /// </summary>
    [DataContract]
    public class IntegrationValue
    {
        /// <summary>
        /// Key 
        /// </summary>
        [DataMember]
        public string key;

        /// <summary>
        /// Value corresponding to the Key 
        /// </summary>
        [DataMember]
        public string key_value ;

        /// <summary>  
        /// Costructor with Key and Value; 
        /// </summary>  
        public  IntegrationValue(string strKey, string strKeyValue)
        {
            // Both values are stored as given, with no null or empty check.
            key = strKey;
            key_value = strKeyValue;
        }

        /// <summary>  
        /// Clean up the Data after a serializaion
        /// </summary>  
        public void SetDefaultValuesAndCleanData()
        {
        }

        /// <summary>
        /// Returns a boolean indicating if all the data has been correctly filled
        /// </summary>  
        public bool IsValid()
        {
            // Always true, so null or empty key and value pass.
            return true;
        }
    }

    /// <summary>
    /// Holds which data to send
    /// </summary>
    [DataContract]
    public class IntegrationRetObject
    {
        /// <summary>
        /// Return Code value of the call
        /// </summary>
        [DataMember]
        public IntegrationReturnCode ReturnCode ;

        /// <summary>
        /// Message to be returned with the call
        /// </summary>
        [DataMember]
        public string Message ;

        /// <summary>
        /// DataTable to returned with the call
        /// </summary>
        [DataMember]
        public DataTable objDataTable;

        /// <summary>
        /// DataTable to returned with the call
        /// </summary>
        [DataMember]
        public DataTable objDataTable2;

        /// <summary>
        /// String holding the JSON values to be returned
        /// </summary>
        [DataMember]
        public string JsonDataTable;

        /// <summary>
        /// String holding the Schema  values to be returned
        /// </summary>
        [DataMember]
        public string JsonDataTableSchema;

        /// <summary>
        /// String holding the Schema  values to be returned
        /// </summary>
        [DataMember]
        public string JsonDataTableExtn;

        /// <summary>
        /// String holding the Schema  values to be returned
        /// </summary>
        [DataMember]
        public string JsonDataTableExtn2;

        /// <summary>
        /// String holding the Schema  values to be returned
        /// </summary>
        [DataMember]
        public string JsonDataTableExtn3;

        /// <summary>
        /// String holding the Schema  values to be returned
        /// </summary>
        [DataMember]
        public string JsonDataTableExtn4;

        /// <summary>
        /// String holding the ID  values to be used to set focus
        /// </summary>
        [DataMember]
        public string IDValue;


        /// <summary>
        /// Bytes array holding file for the call to return
        /// </summary>
        [DataMember]
        public byte[] DocumentFile;


        /// <summary>
        /// List of Bytes array holding file for the call to return
        /// </summary>
        [DataMember]
        public List <byte []>  ListDocumentFile;


        /// <summary>
        /// writes the schema for the dataset given
        /// </summary>
        /// <param name="ds">Dataset</param>
        public void WriteDatasetSchema(DataSet ds)
        {
            // A null or table-less dataset leaves JsonDataTableSchema as it was, which is null
            // unless set earlier.
            if (ds == null || ds.Tables.Count == 0)
                return;
            System.IO.StringWriter schema = new System.IO.StringWriter();
            // This writes an XSD schema, not JSON, so a reader must load it with ReadXmlSchema
            // rather than a JSON parser.
            ds.WriteXmlSchema(schema);

            this.JsonDataTableSchema = schema.ToString();
        }

        /// <summary>
        /// Collection of the Key value to be returned with the call
        /// </summary>
        [DataMember]
        public List<IntegrationValue> KeyValue = new List<IntegrationValue>() ;
        

        /// <summary>
        /// Constructor with parameters
        /// </summary>
        /// <param name="returnCode"></param>
        /// <param name="strMessage"></param>
        public IntegrationRetObject(IntegrationReturnCode returnCode, string strMessage)
        {
            // KeyValue starts as an empty list from its field initializer, but DataContract
            // deserialization runs no constructor or initializer, so a deserialized object has a
            // null KeyValue when the data omits it.
            ReturnCode = returnCode;
            Message = strMessage;
            // An empty IDValue means no control to focus; the remaining fields stay null until
            // set.
            IDValue = "";
        }


        /// <summary>
        /// Stores control_to_focus unchanged as IDValue, so a null argument leaves IDValue null
        /// rather than empty.
        /// </summary>
        public IntegrationRetObject(IntegrationReturnCode returnCode, string strMessage,string control_to_focus)
        {
            ReturnCode = returnCode;
            Message = strMessage;
            IDValue = control_to_focus;
        }
    }
}
