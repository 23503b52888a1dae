/*
 * Registers the three InEwi service interfaces with their concrete classes in a Unity container
 * and returns the same container so calls can be chained.
 */
namespace Lorvomex.PL.InEwi.Client.Extensions
{
    using Lorvomex.PL.InEwi.Client.Interfaces;
    using Lorvomex.PL.InEwi.Client.Services;
    using Lorvomex.PL.InEwi.Client.Services.Api;
    using Unity;

    public static class InEwiRegistrationExtensions
    {
        public static IUnityContainer RegisterInEwiServices(this IUnityContainer container)
        {
            // Without a lifetime manager, Unity creates a new instance on each resolve.
            container.RegisterType<IInEwiConnectionService, InEwiConnectionService>();
            container.RegisterType<IInEwiTeamService, InEwiTeamService>();
            container.RegisterType<IInEwiSynchronizationService, InEwiSynchronizationService>();
            return container;
        }
    }
}
