// Stand-in for the provider interface IAppServer of the desktop application's Midas type
// library, which no package registry serves. It holds only the members that
// ProgramGatewayClient implements.
using System;

namespace Midas
{
    public interface IAppServer
    {
        object AS_ApplyUpdates(String ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);

        object AS_GetRecords(String ProviderName, int Count, out int RecsOut, int Options, String CommandText, ref object Params, ref object OwnerData);

        object AS_DataRequest(String ProviderName, object Data);

        object AS_GetProviderNames();

        object AS_GetParams(String ProviderName, ref object OwnerData);

        object AS_RowRequest(String ProviderName, object Row, int RequestType, ref object OwnerData);

        void AS_Execute(String ProviderName, String CommandText, ref object Params, ref object OwnerData);
    }
}
