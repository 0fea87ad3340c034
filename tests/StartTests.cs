using System.Reflection;
using System.Runtime.CompilerServices;
using ElraTec.ViewModels;
using ReactiveUI;
using Splat;
using Xunit;

namespace ElraTec.Tests
{
    /// <summary>
    /// The start: MainWindowViewModel registers the view of every page and dialog it opens.
    /// </summary>
    public class StartTests
    {
        [Fact]
        public void RegistersAViewForEachPageAndDialog()
        {
            // The constructor needs WPF; RegisterParts is what it runs first.
            var vm = RuntimeHelpers.GetUninitializedObject(typeof(MainWindowViewModel));
            var resolver = new ModernDependencyResolver();
            typeof(MainWindowViewModel).GetMethod("RegisterParts", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(vm, new object[] { resolver });

            Assert.True(resolver.HasRegistration(typeof(IViewFor<Text2SpeechViewModel>)));
            Assert.True(resolver.HasRegistration(typeof(IViewFor<Speech2TextViewModel>)));
            Assert.True(resolver.HasRegistration(typeof(IViewFor<FanyiViewModel>)));
            Assert.True(resolver.HasRegistration(typeof(IViewFor<VipViewModel>)));
            Assert.True(resolver.HasRegistration(typeof(IViewFor<FeedbackViewModel>)));
            Assert.True(resolver.HasRegistration(typeof(IViewFor<ContactViewModel>)));
            Assert.True(resolver.HasRegistration(typeof(IViewFor<AboutViewModel>)));
            Assert.True(resolver.HasRegistration(typeof(IViewFor<PolyphoneViewModel>)));
        }
    }
}
