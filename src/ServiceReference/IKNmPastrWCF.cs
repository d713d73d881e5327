using System;
using System.CodeDom.Compiler;
using System.ServiceModel;


namespace KNmPastrBD.ServiceReference
{
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [ServiceContractAttribute(Namespace="http://kactus", ConfigurationName="ServiceReference.IKNmPastrWCF", SessionMode=SessionMode.Required)]
    public interface IKNmPastrWCF
    {
        
        [OperationContractAttribute(Action="http://kactus/IKNmPastrWCF/AS_ApplyUpdates", ReplyAction="http://kactus/IKNmPastrWCF/AS_ApplyUpdatesResponse")]
        [ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);
        
        [OperationContractAttribute(Action="http://kactus/IKNmPastrWCF/AS_GetRecords", ReplyAction="http://kactus/IKNmPastrWCF/AS_GetRecordsResponse")]
        [ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, 
                    ref object OwnerData);
        
        [ServiceKnownTypeAttribute(typeof(object[]))]
        [OperationContractAttribute(Action="http://kactus/IKNmPastrWCF/AS_DataRequest", ReplyAction="http://kactus/IKNmPastrWCF/AS_DataRequestResponse")]
        object AS_DataRequest(string ProviderName, object[] Data);
        
        [OperationContractAttribute(Action="http://kactus/IKNmPastrWCF/AS_GetProviderNames", ReplyAction="http://kactus/IKNmPastrWCF/AS_GetProviderNamesResponse")]
        object AS_GetProviderNames();
        
        [OperationContractAttribute(Action="http://kactus/IKNmPastrWCF/AS_GetParams", ReplyAction="http://kactus/IKNmPastrWCF/AS_GetParamsResponse")]
        [ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_GetParams(string ProviderName, ref object OwnerData);
        
        [OperationContractAttribute(Action="http://kactus/IKNmPastrWCF/AS_RowRequest", ReplyAction="http://kactus/IKNmPastrWCF/AS_RowRequestResponse")]
        [ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);
        
        [ServiceKnownTypeAttribute(typeof(object[]))]
        [OperationContractAttribute(Action="http://kactus/IKNmPastrWCF/AS_Execute", ReplyAction="http://kactus/IKNmPastrWCF/AS_ExecuteResponse")]
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);
        
        [OperationContractAttribute(Action="http://kactus/IKNmPastrWCF/ProgramLogin", ReplyAction="http://kactus/IKNmPastrWCF/ProgramLoginResponse")]
        [ServiceKnownTypeAttribute(typeof(object[]))]
        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);
        
        [OperationContractAttribute(Action="http://kactus/IKNmPastrWCF/Generic", ReplyAction="http://kactus/IKNmPastrWCF/GenericResponse")]
        [ServiceKnownTypeAttribute(typeof(object[]))]
        int Generic(object[] pDataIN, out object[] pDataOUT);
        
        [OperationContractAttribute(Action="http://kactus/IKNmPastrWCF/BuscarFechaServidor", ReplyAction="http://kactus/IKNmPastrWCF/BuscarFechaServidorResponse")]
        System.DateTime BuscarFechaServidor();
        
        [OperationContractAttribute(Action="http://kactus/IKNmPastrWCF/ActualizarSalidas", ReplyAction="http://kactus/IKNmPastrWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);
        
        [OperationContractAttribute(Action="http://kactus/IKNmPastrWCF/BuscarPathProgramaArreglo", ReplyAction="http://kactus/IKNmPastrWCF/BuscarPathProgramaArregloResponse")]
        [ServiceKnownTypeAttribute(typeof(object[]))]
        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);
        
        [ServiceKnownTypeAttribute(typeof(object[]))]
        [OperationContractAttribute(Action="http://kactus/IKNmPastrWCF/GenerarRMT", ReplyAction="http://kactus/IKNmPastrWCF/GenerarRMTResponse")]
        int GenerarRMT(object[] pDataIN);
        
        [OperationContractAttribute(Action="http://kactus/IKNmPastrWCF/AsignaEmpresa", ReplyAction="http://kactus/IKNmPastrWCF/AsignaEmpresaResponse")]
        [ServiceKnownTypeAttribute(typeof(object[]))]
        void AsignaEmpresa(object[] pDataIN);
        
        [OperationContractAttribute(Action="http://kactus/IKNmPastrWCF/EjecutarSQL", ReplyAction="http://kactus/IKNmPastrWCF/EjecutarSQLResponse")]
        [ServiceKnownTypeAttribute(typeof(object[]))]
        int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);
    }
}
