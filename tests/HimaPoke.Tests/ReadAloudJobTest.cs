/*
 * Creates the internal SpeechSynthesizerLogic by reflection, changes the speed while stopped and
 * then starts reading. It then inspects the private synth field for its state and rate.
 */
using System;
using System.Reflection;
using Xunit;

namespace HimaPoke.Tests
{
    /// <summary>
    /// 朗読: BridgeContent の ReadingBook・changePlaySpeed が呼ぶ SpeechSynthesizerLogic(音声合成は System.Speech のスタンドイン)。
    /// </summary>
    public class ReadAloudJobTest
    {
        /// <summary>語もブックマークも無いSSML(ページを呼ぶイベントが起きない)</summary>
        private const string Ssml = "<speak version=\"1.0\" xmlns=\"http://www.w3.org/2001/10/synthesis\" xml:lang=\"ja-JP\"></speak>";

        [Fact]
        public void ReadButtonAfterASpeedChangeReadsWithoutPausing()
        {
            Type logicType = typeof(PF.Util.BridgeContent).Assembly.GetType("PF.Util.SpeechSynthesizerLogic");
            // Passing true lets Activator use a non-public constructor.
            object logic = Activator.CreateInstance(logicType, true);

            // 停止中に速度を変えてから朗読ボタン: 新しい速度で読み始め、一時停止しない
            logicType.GetMethod("changePlaySpeed").Invoke(logic, new object[] { Ssml, 3, null });
            // The speed change comes first, so this checks that reading afterwards neither pauses
            // nor drops the new rate of 3.
            logicType.GetMethod("ReadingBook").Invoke(logic, new object[] { Ssml, 3, null });
            object synth = logicType.GetField("synth", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(logic);
            Assert.NotEqual("Paused", synth.GetType().GetProperty("State").GetValue(synth).ToString());
            Assert.Equal(3, synth.GetType().GetProperty("Rate").GetValue(synth));
        }
    }
}
