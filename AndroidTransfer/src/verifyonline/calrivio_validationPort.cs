/*
 * Declares the operations of a licence web service as a WCF service contract that a generated
 * client calls over SOAP. Each method is mapped to the Action string in its attribute, and that
 * string, not the C# method name, is what identifies the operation in the SOAP message. Every
 * operation takes and returns plain strings, so any structure in the replies is left for the
 * caller to parse.
 */
namespace AndroidTransfer.verifyonline {
    
    /// <summary>
    /// Contract of the vendor's licence web service (SOAP); the client and its endpoint come from
    /// calrivio_validationPortClient and app.config.
    /// </summary>
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="verifyonline.calrivio_validationPort")]
    public interface calrivio_validationPort {
        
        /// <summary>
        /// ReplyAction "*" lets WCF accept a reply carrying any action header instead of checking
        /// it against a fixed value.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="getGreenwichTime", ReplyAction="*")]
        string getGreenwichTime();
        
        /// <summary>
        /// The Action string must match the service's operation name exactly as spelled, so
        /// renaming it would break the call even if the method name were kept.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="Activate_lience", ReplyAction="*")]
        string Activate_lience(string info);
        
        [System.ServiceModel.OperationContractAttribute(Action="validation_licence_status", ReplyAction="*")]
        string validation_licence_status(string lience, string machinecode);
        
        /// <summary>
        /// Takes the same two arguments as validation_licence_status but is a separate operation
        /// with its own Action.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="validation_licence", ReplyAction="*")]
        string validation_licence(string lience, string machinecode);
        
        [System.ServiceModel.OperationContractAttribute(Action="get_ActivationCode", ReplyAction="*")]
        string get_ActivationCode(string licence, string machinecode);
        
        [System.ServiceModel.OperationContractAttribute(Action="validation_machinecode", ReplyAction="*")]
        string validation_machinecode(string machinecode);
        
        [System.ServiceModel.OperationContractAttribute(Action="show_machinecode", ReplyAction="*")]
        string show_machinecode(string licence);
        
        [System.ServiceModel.OperationContractAttribute(Action="machineUnbind", ReplyAction="*")]
        string machineUnbind(string machinecode);
        
        [System.ServiceModel.OperationContractAttribute(Action="dueDate", ReplyAction="*")]
        string dueDate(string par);
        
        [System.ServiceModel.OperationContractAttribute(Action="prestore_licence", ReplyAction="*")]
        string prestore_licence(string License, string ProductName);
        
        [System.ServiceModel.OperationContractAttribute(Action="deliver_licence", ReplyAction="*")]
        string deliver_licence(string ProductName, string MachineCode);
        
        [System.ServiceModel.OperationContractAttribute(Action="relevance_licence", ReplyAction="*")]
        string relevance_licence(string consumerinfo, string productname);
        
        /// <summary>
        /// Takes no arguments, like getGreenwichTime, so its request carries nothing from the
        /// caller.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="ispro", ReplyAction="*")]
        string ispro();
    }
}
