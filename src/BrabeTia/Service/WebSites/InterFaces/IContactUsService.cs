/*
 * Declares one void call that takes a QAndARecord.
 */
using BrabeTia.Models.WebSites;

namespace BrabeTia.Service.WebSites.InterFaces
{
    public interface IContactUsService
    {
        void SendLineResultMessage(QAndARecord record);
    }
}
