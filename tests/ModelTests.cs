/*
 * Loads XML scene documents into the model through a temporary file and checks the resulting
 * object tree and its typed attribute values. It also checks how unknown elements and bad values
 * surface as library exceptions, how a model writes itself back to XML, and how view models keep
 * the model and durations in step. `Load` and `Output` are the shared read and write paths. The
 * temporary file is deleted as soon as `AttachFile` returns, so loading must read everything
 * during that call.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Common.PhotoMovie;
using Quarovan.WPFLib.Model.PhotoMovie;
using Quarovan.WPFLib.ViewModels.PhotoMovie;
using Xunit;

namespace Tests
{
    public class ModelTests
    {
        /// <summary>
        /// Nests handler, scene, canvas, image variable with an effect, and animation with an
        /// easing function. It uses both duration forms: "00:00:05" is a time span, while the
        /// animation's "0.5" is a rate.
        /// </summary>
        const string Document =
            "<ContextHandler BgColor='0.1,0.2,0.3,1'><SceneElements>" +
            "<Scene Name='RenderScene' Duration='00:00:05'><ChildElements>" +
            "<DesignCanvas Name='Canvas' Width='1' Height='1' BgColor='0,0,0,1'>" +
            "<Variables><ImageVariable Name='Image01' Pitch='1.5'><Effects><BrightnessEffect Brightness='0.25'/></Effects></ImageVariable></Variables>" +
            "<Animations><SplineDoubleAnimation TargetName='Image01.Pitch' From='0.5' To='2' Duration='0.5' Spline='0.1,0.2,0.3,0.4'>" +
            "<EasingFunction><BackEase Amplitude='0.7' EasingMode='EaseIn'/></EasingFunction></SplineDoubleAnimation></Animations>" +
            "</DesignCanvas></ChildElements></Scene></SceneElements></ContextHandler>";

        static ContextHandler Load(string xml)
        {
            var path = Path.GetTempFileName();
            try
            {
                File.WriteAllText(path, xml);
                var handler = new ContextHandler();
                // The file is deleted in the `finally` block right after this call, so the handler
                // cannot read it again later.
                handler.AttachFile(path, true);
                return handler;
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void SceneDocumentLoadsElementsAndValues()
        {
            var handler = Load(Document);
            Assert.Equal(0.2, handler.BgColor.Green);
            var scene = Assert.IsType<Scene>(handler.SceneElements.Single());
            Assert.Equal("RenderScene", scene.Name);
            // 5 seconds times 10,000,000 ticks per second is 50,000,000.
            Assert.Equal(50000000L, scene.Duration);
            var canvas = Assert.IsType<DesignCanvas>(scene.ChildElements.Single());
            Assert.Equal(1.0, canvas.BgColor.Alpha);
            var image = Assert.IsType<ImageVariable>(canvas.Variables.Single());
            Assert.Equal(1.5, image.Pitch);
            Assert.Equal(0.25, Assert.IsType<BrightnessEffect>(image.Effects.Single()).Brightness);
            var anim = Assert.IsType<SplineDoubleAnimation>(canvas.Animations.Single());
            Assert.Equal("Image01.Pitch", anim.TargetName);
            Assert.Equal(2.0, anim.To);
            Assert.True(anim.Duration.IsTimeRate);
            Assert.Equal(0.5, anim.Duration.TimeRate);
            // In "0.1,0.2,0.3,0.4" the third number is `PT2.X`, so the values form the point pairs
            // (0.1,0.2) and (0.3,0.4).
            Assert.Equal(0.3, anim.Spline.PT2.X);
            var ease = Assert.IsType<BackEase>(anim.EasingFunction);
            Assert.Equal(0.7, ease.Amplitude);
            // `PickAttribute` exposes the stored text "EaseIn" through `TargetString` rather than
            // a parsed enum.
            Assert.Equal("EaseIn", ease.PickAttribute("EasingMode").TargetString);
            // The nested easing function carries the same handler as the document that loaded it.
            Assert.Same(handler, ease.Handler);
        }

        [Fact]
        public void UnknownElementAndBadValueGiveLibraryErrors()
        {
            // Child lists are reached through reflection (AddXxx), which wraps the library's error.
            var ex = Assert.Throws<TargetInvocationException>(() => Load("<ContextHandler><SceneElements><NoSuchScene/></SceneElements></ContextHandler>"));
            // The code is stored as an int, so the enum value is cast before comparing.
            var pm = Assert.IsType<PhotoMovieException>(ex.InnerException);
            Assert.Equal((int)ErrorCode.FailedToCreateObject, pm.Code);

            // The bad Duration "five" does not stop the load; the failure only appears when the
            // property is read.
            var scene = (Scene)Load("<ContextHandler><SceneElements><Scene Duration='five'/></SceneElements></ContextHandler>").SceneElements.Single();
            Assert.Throws<ResourceException>(() => scene.Duration);
        }

        /// <summary>
        /// Writes the model under a throwaway Root element and returns the element it appended.
        /// </summary>
        static XmlElement Output(XmlHandleModel model)
        {
            var doc = new XmlDocument();
            doc.AppendChild(doc.CreateElement("Root"));
            model.Output(doc.DocumentElement, doc);
            return (XmlElement)doc.DocumentElement.FirstChild;
        }

        [Fact]
        public void StyleIsWrittenOnceSoTheOutputReadsBack()
        {
            var doc = new XmlDocument();
            doc.LoadXml("<BrightnessEffect Style='S'/>");
            var effect = new BrightnessEffect();
            effect.Parse(doc.DocumentElement);
            var written = Output(effect);
            // A Style attribute read from input is written back as PencilStyle, not as Style.
            Assert.False(written.HasAttribute("Style"));
            Assert.Equal("S", written.GetAttribute("PencilStyle"));
            // There is no assertion here; the test passes only if parsing the written element does
            // not throw.
            new BrightnessEffect().Parse(written);
        }

        [Fact]
        public void ClearedEasingLeavesTheModel()
        {
            var animation = new BoolAnimation();
            var viewmodel = new BoolAnimationViewModel(null);
            viewmodel.Attach(animation);
            // Sets the easing function on the model directly, bypassing the view model, so the
            // next line checks that clearing it through the view model still reaches the model.
            animation.PickAttribute("EasingFunction").TargetObject = new BackEase();
            viewmodel.EasingFunction = null;
            Assert.Null(animation.EasingFunction);
            // Once the easing function is cleared, no EasingFunction child element is written.
            Assert.Null(Output(animation).SelectSingleNode("EasingFunction"));
        }

        [Fact]
        public void HandlerDurationFollowsTheLatestSceneEnd()
        {
            var path = Path.GetTempFileName();
            File.WriteAllText(path, "<ContextHandler><SceneElements><Scene Duration='00:00:05'/></SceneElements></ContextHandler>");
            var handler = new ContextHandlerViewModel();
            handler.AttachFile(path);
            File.Delete(path);
            // The handler's duration equals the end of its only scene, which is 5 seconds.
            Assert.Equal(50000000L, handler.Duration);
            var scene = Assert.IsType<SceneViewModel>(handler.ChildElementItems.Single());
            // Shortening the scene to 3 seconds also shortens the handler, so the duration is
            // recomputed from the scenes rather than only ever increasing.
            scene.Duration = 30000000L;
            Assert.Equal(30000000L, handler.Duration);
        }
    }
}
