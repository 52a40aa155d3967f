using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using StrokeOrderCheck;
using Xunit;

namespace HimaPoke.Tests
{
    /// <summary>
    /// 書き順判定(005 MatchingStrokeOrder)を出荷するお手本ファイルで確かめる。
    /// </summary>
    public class StrokeOrderTest
    {
        private static readonly List<Point> Yoko = Line(40, 110, 200, 110);
        private static readonly List<Point> Tate = Line(120, 30, 120, 210);

        private static List<Point> Line(int x1, int y1, int x2, int y2)
        {
            return Enumerable.Range(0, 9).Select(i => new Point(x1 + (x2 - x1) * i / 8, y1 + (y2 - y1) * i / 8)).ToList();
        }

        private static MatchingStrokeOrder LoadShippedTemplate()
        {
            // お手本はカレントディレクトリからの相対パス(.\TEHON\...)で読まれる
            string cwd = Directory.GetCurrentDirectory();
            Directory.SetCurrentDirectory(Path.Combine(TestPaths.PFRoot, "bin", "viewer"));
            try
            {
                var matching = new MatchingStrokeOrder();
                matching.Initialize();
                return matching;
            }
            finally
            {
                Directory.SetCurrentDirectory(cwd);
            }
        }

        [Fact]
        public void JuuInRightOrderMatchesAndReversedOrderDoesNot()
        {
            var matching = LoadShippedTemplate();
            int juu = matching.GetTehonCharacters().IndexOf('十');
            Assert.True(juu >= 0);
            Assert.True(matching.CheckTehonId(juu));
            Assert.True(matching.CheckStrokeCount(juu, 2));

            int[] right = matching.Matching(juu, new List<List<Point>> { Yoko, Tate });
            Assert.Equal(new[] { -1, 1, 2 }, right);

            int[] reversed = matching.Matching(juu, new List<List<Point>> { Tate, Yoko });
            Assert.Equal(new[] { -1, 2, 1 }, reversed);
        }

        [Fact]
        public void WrongStrokeCountAndUnknownCharacterAreRefused()
        {
            var matching = LoadShippedTemplate();
            int juu = matching.GetTehonCharacters().IndexOf('十');
            Assert.False(matching.CheckStrokeCount(juu, 1));
            Assert.False(matching.CheckTehonId(matching.GetTehonPatternCount()));
        }
    }
}
