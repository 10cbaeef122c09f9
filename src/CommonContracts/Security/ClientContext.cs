/*
 * Holds the current user principal and raises ProfileUpdated when a profile changes; the static
 * Current gives shared access to one context.
 */
using CommonContracts.Game;
using CommonContracts.Responses;
using System;
using System.Threading.Tasks;
using Utils.Security.Principal;

namespace CommonContracts.Security
{
    internal class ClientContext : IClientContext
    {
        public static IClientContext Current { get; set; }
        public IPrincipal User { get; set; }
        public event Func<UserData, Task> ProfileUpdated;

        public Task OnProfileUpdate(UserData user) {
            // A null user or no subscribers returns a completed task, so callers can always await
            // the result.
            if (user == null || ProfileUpdated == null) { 
                return Task.CompletedTask; 
            }

            return ProfileUpdated(user);
        }

        
    }
}
