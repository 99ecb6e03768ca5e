/*
 * Declares enums nested in the partial TaxPro class of GSPIntegrationService: urlType names one
 * operation per member, requestType names HTTP verbs, and GSTRFilingType fixes explicit numeric
 * codes for filing kinds.
 */
using System;
using Newtonsoft.Json;
using RestSharp;

namespace Integration
{
    /// <summary>  
    /// The GSP Integration Service   
    /// </summary>  
    public static partial class GSPIntegrationService
    {
        #region GSP Integrated routiones

        /// <summary>  
        /// The Generic TaxPro integration   
        /// </summary>  
        public partial class TaxPro
        {
            /// <summary>
            /// Members take implicit values in declaration order from 0, so inserting one mid-list
            /// renumbers every later member.
            /// </summary>
            public enum urlType { EWBAuthenticate, EWBGenerate , EWBCancel , EWBGetDetail ,
                                    EWBPrint , EWBPrintDetail , EInvAuthenticate, EInvGenerate , EInvCancel , EInvGetInfo ,
                                    SearchTaxPayer , GstrOTP , GstrOTP_gstr2b , GstrAuthToken , Gstr1Save , Gstr1GetB2B , Gstr1GetB2C , Gstr1GenSummary , Gstr1Submit , Gstr1File ,
                                    GSTR3BSave , GSTR3BRetOffSet , GSTR3BFile , aspAPIBal, GetGstr2A, GetGstr2A_CDN ,GetGstr2B, GetGstr2B_CND ,
                                    /// <summary>
                                    /// Appending new members after Gstr4File keeps existing numeric
                                    /// values unchanged.
                                    /// </summary>
                                    GstrAuthToken_gstr2b, ReturnStatus , Gstr4Save , Gstr4Submit , Gstr4File
                                    };


            /// <summary>
            /// Implicit values: Get=0, Post=1, Delete=2, Put=3.
            /// </summary>
            public enum requestType { Get, Post, Delete , Put }
            
        }

        /// <summary>  
        /// The GST Filing Type   
        /// </summary>  
        [SmartAssembly.Attributes.Integration.DoNotObfuscate, SmartAssembly.Attributes.Integration.DoNotObfuscateType]
        public enum GSTRFilingType { Others = 0, GSTR1 = 1, GSTR3B = 2, GSTR4 = 3 };


        #endregion

    }
}
