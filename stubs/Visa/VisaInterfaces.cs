// Stand-in (stubs/Visa): the parts of Ivi.Visa.Interop that the code uses and that the project's own
// declaration file (002_Platform/src/Ivi/Visa/Interop/Ivi.Visa.Interop.cs) does not declare.
// There is no COM here: these are plain managed interfaces, implemented by the managed classes in
// this folder, which carry SCPI over TCP.
namespace Ivi.Visa.Interop
{
    public interface IVisaSession
    {
    }

    public interface IBaseMessage
    {
        void Clear();
    }

    public interface IEvent
    {
    }

    public interface IResourceManager
    {
        IVisaSession Open(string ResourceName, AccessMode mode = AccessMode.NO_LOCK, int openTimeout = 2000, string OptionString = "");
    }
}
