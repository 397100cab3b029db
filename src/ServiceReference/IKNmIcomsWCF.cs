namespace KNmIcomsBD.ServiceReference {
    using System;
    using System.ServiceModel;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [ServiceContractAttribute(Namespace="http://kactus", ConfigurationName="ServiceReference.IKNmIcomsWCF", SessionMode=SessionMode.Required)]
    public interface IKNmIcomsWCF {
        
        [OperationContract(Action="http://kactus/IKNmIcomsWCF/AS_ApplyUpdates", ReplyAction="http://kactus/IKNmIcomsWCF/AS_ApplyUpdatesResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);
        
        [OperationContract(Action="http://kactus/IKNmIcomsWCF/AS_GetRecords", ReplyAction="http://kactus/IKNmIcomsWCF/AS_GetRecordsResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);
        
        [OperationContract(Action="http://kactus/IKNmIcomsWCF/AS_DataRequest", ReplyAction="http://kactus/IKNmIcomsWCF/AS_DataRequestResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_DataRequest(string ProviderName, object[] Data);
        
        [OperationContract(Action="http://kactus/IKNmIcomsWCF/AS_GetProviderNames", ReplyAction="http://kactus/IKNmIcomsWCF/AS_GetProviderNamesResponse")]
        object AS_GetProviderNames();
        
        [OperationContract(Action="http://kactus/IKNmIcomsWCF/AS_GetParams", ReplyAction="http://kactus/IKNmIcomsWCF/AS_GetParamsResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_GetParams(string ProviderName, ref object OwnerData);
        
        [OperationContract(Action="http://kactus/IKNmIcomsWCF/AS_RowRequest", ReplyAction="http://kactus/IKNmIcomsWCF/AS_RowRequestResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);
        
        [OperationContract(Action="http://kactus/IKNmIcomsWCF/AS_Execute", ReplyAction="http://kactus/IKNmIcomsWCF/AS_ExecuteResponse")]
        [ServiceKnownType(typeof(object[]))]
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);
        
        [OperationContract(Action="http://kactus/IKNmIcomsWCF/ProgramLogin", ReplyAction="http://kactus/IKNmIcomsWCF/ProgramLoginResponse")]
        [ServiceKnownType(typeof(object[]))]
        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);
        
        [OperationContract(Action="http://kactus/IKNmIcomsWCF/Generic", ReplyAction="http://kactus/IKNmIcomsWCF/GenericResponse")]
        [ServiceKnownType(typeof(object[]))]
        int Generic(object[] pDataIN, out object[] pDataOUT);
        
        [OperationContract(Action="http://kactus/IKNmIcomsWCF/BuscarFechaServidor", ReplyAction="http://kactus/IKNmIcomsWCF/BuscarFechaServidorResponse")]
        System.DateTime BuscarFechaServidor();
        
        [OperationContract(Action="http://kactus/IKNmIcomsWCF/ActualizarSalidas", ReplyAction="http://kactus/IKNmIcomsWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);
        
        [OperationContract(Action="http://kactus/IKNmIcomsWCF/BuscarPathProgramaArreglo", ReplyAction="http://kactus/IKNmIcomsWCF/BuscarPathProgramaArregloResponse")]
        [ServiceKnownType(typeof(object[]))]
        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);
        
        [OperationContract(Action="http://kactus/IKNmIcomsWCF/GenerarRMT", ReplyAction="http://kactus/IKNmIcomsWCF/GenerarRMTResponse")]
        [ServiceKnownType(typeof(object[]))]
        int GenerarRMT(object[] pDataIN);
        
        [OperationContract(Action="http://kactus/IKNmIcomsWCF/AsignaEmpresa", ReplyAction="http://kactus/IKNmIcomsWCF/AsignaEmpresaResponse")]
        [ServiceKnownType(typeof(object[]))]
        void AsignaEmpresa(object[] pDataIN);
        
        [OperationContract(Action="http://kactus/IKNmIcomsWCF/EjecutarSQL", ReplyAction="http://kactus/IKNmIcomsWCF/EjecutarSQLResponse")]
        [ServiceKnownType(typeof(object[]))]
        int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);
    }
}
