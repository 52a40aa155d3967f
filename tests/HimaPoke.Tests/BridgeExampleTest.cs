using Xunit;

namespace HimaPoke.Tests
{
    /// <summary>
    /// ブリッジの例: ビューアーを起動してBridgeContentのメソッドを名前で呼び、結果を表示する。
    /// </summary>
    public class BridgeExampleTest
    {
        [Fact]
        public void SettingUpdateIsReadBackThroughTheBridge()
        {
            var pf = new PfRootCopy();
            Assert.Equal("True", pf.Bridge("UpdateAppSetting", "learning_history_local_capacity", "200"));
            Assert.Contains("\"learning_history_local_capacity\":\"200\"", pf.Bridge("GetAppSetting"));
        }

        [Fact]
        public void UnknownMethodOrWrongArgumentCountExitsNonZero()
        {
            var pf = new PfRootCopy();
            var unknown = pf.Call("NoSuchMethod");
            Assert.Equal(2, unknown.ExitCode);
            Assert.Contains("NoSuchMethod", unknown.Error);
            Assert.Equal(2, pf.Call("GetAppSetting", "extra").ExitCode);
        }
    }
}
