using System;
using System.CodeDom.Compiler;
using System.ServiceModel;

namespace KNmRerswBD
{
    namespace ServiceReference
    {
        [GeneratedCode("System.ServiceModel", "4.0.0.0")]
        [ServiceContract(Namespace = "http://kactus", ConfigurationName = "ServiceReference.IKNmRerswWCF", SessionMode = SessionMode.Required)]
        public interface IAppService
        {
            #region IAppServer Miembros
            [ServiceKnownType(typeof(object[]))]
            [OperationContract(Action = "http://kactus/IKNmRerswWCF/AS_ApplyUpdates", ReplyAction = "http://kactus/IKNmRerswWCF/AS_ApplyUpdatesResponse")]
            object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);

            [ServiceKnownType(typeof(Object[]))]
            [OperationContract(Action = "http://kactus/IKNmRerswWCF/AS_GetRecords", ReplyAction = "http://kactus/IKNmRerswWCF/AS_GetRecordsResponse")]
            object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);

            [ServiceKnownType(typeof(Object[]))]
            [OperationContract(Action = "http://kactus/IKNmRerswWCF/AS_DataRequest", ReplyAction = "http://kactus/IKNmRerswWCF/AS_DataRequestResponse")]
            object AS_DataRequest(string ProviderName, object[] Data);

            [ServiceKnownType(typeof(Object[]))]
            [OperationContract(Action = "http://kactus/IKNmRerswWCF/AS_GetProviderNames", ReplyAction = "http://kactus/IKNmRerswWCF/AS_GetProviderNamesResponse")]
            object AS_GetProviderNames();
            [ServiceKnownType(typeof(Object[]))]
            [OperationContract(Action = "http://kactus/IKNmRerswWCF/AS_GetParams", ReplyAction = "http://kactus/IKNmRerswWCF/AS_GetParamsResponse")]
            object AS_GetParams(string ProviderName, ref object OwnerData);
            [ServiceKnownType(typeof(Object[]))]
            [OperationContract(Action = "http://kactus/IKNmRerswWCF/AS_RowRequest", ReplyAction = "http://kactus/IKNmRerswWCF/AS_RowRequestResponse")]
            object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);
            [ServiceKnownType(typeof(Object[]))]
            [OperationContract(Action = "http://kactus/IKNmRerswWCF/AS_Execute", ReplyAction = "http://kactus/IKNmRerswWCF/AS_ExecuteResponse")]
            void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);

            #endregion

            #region IKNmRersw Miembros
            [ServiceKnownType(typeof(Object[]))]
            [OperationContract(Action = "http://kactus/IKNmRerswWCF/ProgramLogin", ReplyAction = "http://kactus/IKNmRerswWCF/ProgramLoginResponse")]
            int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);
            #endregion

            #region IKNmRersw Miembros
            [ServiceKnownType(typeof(Object[]))]
            [OperationContract(Action = "http://kactus/IKNmRerswWCF/Generic", ReplyAction = "http://kactus/IKNmRerswWCF/GenericResponse")]
            int Generic(object[] pDataIN, out object[] pDataOUT);
            #endregion

            [OperationContract(Action = "http://kactus/IKNmRerswWCF/BuscarFechaServidor", ReplyAction = "http://kactus/IKNmRerswWCF/BuscarFechaServidorResponse")]
            DateTime BuscarFechaServidor();

            [OperationContract(Action = "http://kactus/IKNmRerswWCF/ActualizarSalidas", ReplyAction = "http://kactus/IKNmRerswWCF/ActualizarSalidasResponse")]
            void ActualizarSalidas(string pStCodProg);

            [ServiceKnownType(typeof(Object[]))]
            [OperationContract(Action = "http://kactus/IKNmRerswWCF/BuscarPathProgramaArreglo", ReplyAction = "http://kactus/IKNmRerswWCF/BuscarPathProgramaArregloResponse")]
            void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);

            [ServiceKnownType(typeof(Object[]))]
            [OperationContract(Action = "http://kactus/IKNmRerswWCF/GenerarRMT", ReplyAction = "http://kactus/IKNmRerswWCF/GenerarRMTResponse")]
            int GenerarRMT(object[] pDataIN);

            [ServiceKnownType(typeof(Object[]))]
            [OperationContract(Action = "http://kactus/IKNmRerswWCF/AsignaEmpresa", ReplyAction = "http://kactus/IKNmRerswWCF/AsignaEmpresaResponse")]
            void AsignaEmpresa(object[] pDataIN);

            [ServiceKnownType(typeof(Object[]))]
            [OperationContract(Action = "http://kactus/IKNmRerswWCF/EjecutarSQL", ReplyAction = "http://kactus/IKNmRerswWCF/EjecutarSQLResponse")]
            int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);

            [ServiceKnownType(typeof(Object[]))]
            [OperationContract(Action = "http://kactus/IKNmRerswWCF/EjecutaProc", ReplyAction = "http://kactus/IKNmRerswWCF/EjecutaProcResponse")]
            int EjecutaProc(object[] pDataIn, out object[] pDataOut, out string pStError);
        }
    }
}
