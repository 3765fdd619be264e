namespace RalleTor.SvcVoucher {
    using System.Diagnostics;
    using System.Web.Services;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    using RalleTor.BravoTia.Service;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9037.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="ApyMyBox_Webservice_VoucherWebserviceBinding", Namespace="urn:VoucherWebservice")]
    public partial class ApyMyBoxWebserviceVoucherWebserviceService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        public ApyMyBoxWebserviceVoucherWebserviceService() {
            this.Url = global::RalleTor.Properties.Settings.Default.ralletor_SvcVoucher_ApyMyBox_Webservice_VoucherWebserviceService;
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:VoucherWebservice#getVoucherInfo", RequestNamespace="urn:VoucherWebservice", ResponseNamespace="urn:VoucherWebservice")]
        [SoapPatchExtension()]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string getVoucherInfo(string reference, string token) {
            object[] results = this.Invoke("getVoucherInfo", new object[] {
                        reference,
                        token});
            return ((string)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:VoucherWebservice#checkToken", RequestNamespace="urn:VoucherWebservice", ResponseNamespace="urn:VoucherWebservice")]
        [SoapPatchExtension()]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public bool checkToken(string token) {
            object[] results = this.Invoke("checkToken", new object[] {
                        token});
            return ((bool)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:VoucherWebservice#reserveAVoucher", RequestNamespace="urn:VoucherWebservice", ResponseNamespace="urn:VoucherWebservice")]
        [SoapPatchExtension()]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string reserveAVoucher(string reference, string token, string orderRef, string customerExternalReference) {
            object[] results = this.Invoke("reserveAVoucher", new object[] {
                        reference,
                        token,
                        orderRef,
                        customerExternalReference});
            return ((string)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:VoucherWebservice#cancelAVoucherReservation", RequestNamespace="urn:VoucherWebservice", ResponseNamespace="urn:VoucherWebservice")]
        [SoapPatchExtension()]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string cancelAVoucherReservation(string reference, string token) {
            object[] results = this.Invoke("cancelAVoucherReservation", new object[] {
                        reference,
                        token});
            return ((string)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:VoucherWebservice#burnAVoucher", RequestNamespace="urn:VoucherWebservice", ResponseNamespace="urn:VoucherWebservice")]
        [SoapPatchExtension()]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string burnAVoucher(string reference, string token, float amount) {
            object[] results = this.Invoke("burnAVoucher", new object[] {
                        reference,
                        token,
                        amount});
            return ((string)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:VoucherWebservice#disableAVoucher", RequestNamespace="urn:VoucherWebservice", ResponseNamespace="urn:VoucherWebservice")]
        [SoapPatchExtension()]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string disableAVoucher(string reference, string token) {
            object[] results = this.Invoke("disableAVoucher", new object[] {
                        reference,
                        token});
            return ((string)(results[0]));
        }
    }
}
