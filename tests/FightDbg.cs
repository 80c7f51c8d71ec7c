using System;
using Clunky;
using TheGame;
using Xunit;
namespace Tests
{
    public class FightDbg
    {
        [Fact]
        public void Dbg()
        {
            GameHost g = GameHost.Get();
            g.Do(() => { try { var t = AssetStorage.LoadTexture2D("Image/palace/stumpSeat"); Console.Error.WriteLine("MAIN ok " + (t != null)); } catch (Exception e) { Console.Error.WriteLine("MAIN " + e); } });
            Exception err = null; bool ok = false;
            var th = new System.Threading.Thread(() => { try { ok = AssetStorage.LoadTexture2D("Image/palace/stumpSeat") != null; } catch (Exception e) { err = e; } });
            th.Start(); while (th.IsAlive) g.Frames(1);
            Console.Error.WriteLine("THREAD ok " + ok + " " + err);
            g.Do(() => { try { var t = AssetStorage.LoadTexture2D("Image/gui/disk/disk"); Console.Error.WriteLine("MAIN2 ok " + (t != null)); } catch (Exception e) { Console.Error.WriteLine("MAIN2 " + e.Message); } });
        }
    }
}
