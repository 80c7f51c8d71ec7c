using System;
using System.Linq;
using Clunky;
using Xunit;
using Xunit.Abstractions;
namespace Tests {
public class Scratch {
  ITestOutputHelper o; public Scratch(ITestOutputHelper o) { this.o = o; }
  [Fact] public void Look() {
    DateTime t0 = DateTime.Now;
    var g = GameHost.Get();
    o.WriteLine("started " + (DateTime.Now - t0).TotalSeconds);
    for (int i = 0; i < 8; i++) { System.Threading.Thread.Sleep(1000);
      g.Frames(10);
      o.WriteLine((DateTime.Now - t0).TotalSeconds + " top=" + g.Top + " frames=" + Game.frameCount + " dt=" + g.Get(() => Game.FrameDeltaTime) + " gui=" + g.Get(() => string.Join(",", GUI.root.Babies.Select(b => b.GetType().Name + ":" + b.IsShown))) + " comic=" + g.Get(() => ComicPlayer.IsPlaying));
    }
  }
}}
