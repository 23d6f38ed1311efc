using Xunit;

namespace Tests
{
    /// <summary>Fades that follow one another.</summary>
    public class EffectsRulesTests
    {
        [Fact]
        public void Fade_StartedFromAnEndedFadesCallbackIsStoppedByTheNextFade()
        {
            using var stage = new Stage();
            var fade = stage.Make<FadePanelController>();
            bool blackDone = false;
            fade.FadeToClear(() => fade.FadeToBlack(() => blackDone = true));
            Stage.Run(0.6f);
            fade.FadeToClear();
            Stage.Run(1f);
            Assert.False(blackDone);
            Assert.False(fade.gameObject.activeSelf);
        }
    }
}
