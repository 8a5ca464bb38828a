// Stand-in for Acr.UserDialogs (not served here): dialogs answered by the host.
using System;

namespace Acr.UserDialogs
{
    public interface IProgressDialog : IDisposable
    {
    }
}
