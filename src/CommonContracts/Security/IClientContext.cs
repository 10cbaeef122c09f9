/*
 * Declares the client context: a settable current principal, plus an event and a method that both
 * take updated user data. The principal interface has no members.
 */
using System;
using System.Threading.Tasks;
using CommonContracts.Responses;
using Utils.Security.Principal;

namespace CommonContracts.Security
{
    internal interface IClientContext
    {
        IPrincipal User { get; set; }
        event Func<UserData, Task> ProfileUpdated;
        Task OnProfileUpdate(UserData user);
    }
}

namespace Utils.Security.Principal
{
    internal interface IPrincipal
    {
    }
}
