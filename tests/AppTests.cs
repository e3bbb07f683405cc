/*
 * Loads the main view resource the way the application starts up and checks what was built from
 * it: the scene, its template, the image variable, its effects and the background music. The
 * add-on assembly and both XAML resources are registered with AssemblyHandler and ObjectCreator
 * through their types before the ContextHandler attaches the view.
 */
using System.Linq;
using System.Reflection;
using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Common.PhotoMovie;
using Quarovan.WPFLib.Model.PhotoMovie;
using TiltShiftStudio.Models;
using Xunit;

namespace Tests
{
    public class AppTests
    {
        [Fact]
        public void MainViewDataHoldsWhatTheAppLooksUp()
        {
            // Registered as App.OnStartup does.
            Assembly app = typeof(ImageVariableExt).Assembly;
            AssemblyHandler.AppendAddOn(new AssemblyInfo()
            {
                FileName = app.FullName,
                TargetAssembly = app,
                ModelNameSpace = "TiltShiftStudio.Models",
                ViewModelNameSpace = "TiltShiftStudio.ViewModels"
            });
            ObjectCreator.AddTemplateResource("TiltShiftStudio.XAML.TemplateTest.xaml");
            ObjectCreator.AddStockObjectResource("TiltShiftStudio.XAML.InitialData.xaml");

            var handler = new ContextHandler();
            handler.AttachResource(TiltShiftStudio.Properties.Resources.MainViewResource);

            // Single throws unless exactly one scene element is named RenderScene.
            var scene = (Scene)handler.SceneElements.Single(e => ((BaseElement)e).Name == "RenderScene");
            var template = ObjectCreator.GetTemplate(scene.AttachTemplate, handler);
            Assert.Contains(template.Variables, v => v is ImageVariableExt && ((BaseElement)v).Name == "Image01");
            Assert.Contains(template.ChildElements, e => ((BaseElement)e).Name == "Logo");

            var image = scene.Variables.OfType<SceneImageVariableExt>().Single();
            Assert.Equal("Canvas.Image01", image.Name);
            var effects = image.Effects.Cast<BaseElement>().Select(e => e.Name).ToList();
            // Assert.Subset checks that its second set lies within the first, so all four effects
            // must be present while others are allowed.
            Assert.Subset(effects.ToHashSet(), new[] { "TiltShiftEffect", "EdgeShadowEffect", "BrightnessEffect", "ContrastEffect" }.ToHashSet());

            var bgm = handler.AudioElements.OfType<AudioExt>().Single();
            Assert.Equal("BGM", bgm.Name);
            // The sequences are compared in order, so FadeIn must come before FadeOut.
            Assert.Equal(new[] { "FadeIn", "FadeOut" }, bgm.Animations.Cast<BaseElement>().Select(a => a.Name));
        }
    }
}
