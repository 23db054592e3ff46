/*
 * Runs an aquarium mini-game: a magnet on a rope is dragged sideways and released to drop, and if
 * it comes back up near the gear on the floor it lifts the gear, which can then be taken as an
 * item. Fishes spawn continuously into three layers of different scale, and a fish in either of
 * the two nearer layers that passes within 200 units of a lifted gear knocks it loose. Update
 * spawns fishes and checks for knocks, Touch drives dragging and item use, and the magnet's Move
 * callbacks chain the descent, the hook test and the ascent. Progress persists in Player.Data
 * under aquarium_magnet_put and aquarium_win; when aquarium_win is already set, the magnet, rope
 * and gear are not created.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static DORRATRO.BusinessLogic.DummyObject;
using ElmeTro.UI;
using ElmeTro.Utility;

namespace DORRATRO.BusinessLogic.MiniGames
{
	public class Aquarium : BaseMiniGame
	{
		/// <summary>
		/// Parallel tables indexed by fish id: sprite name, number of strips and width; the width
		/// sets the offscreen start and, divided by the strip count, the strip step, e.g. 360 / 20
		/// = 18.
		/// </summary>
		private readonly static string[] s_fishes =
			{ "fish_1", "fish_2", "fish_3", "fish_4", "fish_5", "fish_6", "fish_7", "fish_8", "fish_9", "fish_10" };
		private readonly static int[] s_fishesSplit =
			{ 20, 20, 20, 20, 20, 20, 20, 20, 20, 20 };
		private readonly static int[] s_fishesSize =
			{ 360, 320, 300, 340, 320, 360, 320, 300, 340, 320 };

		/// <summary>
		/// Durations in ms of the magnet's fall and rise; a hooked gear rises using the same up
		/// duration.
		/// </summary>
		private readonly static int s_magnetDownDuration = 3000;
		private readonly static int s_magnetUpDuration = 4000;

		/// <summary>
		/// Speed in units per ms of a knocked gear's fall, and its rotation per ms during that
		/// fall.
		/// </summary>
		private readonly static float s_gearDropSpeed = 0.5f;
		private readonly static float s_gearRotateSpeed = 0.1f;

		/// <summary>
		/// A fish sprite plus one hidden child per frame of the same sprite, each placed step
		/// further right, so the children rebuild the fish as strips that Update uses to clip it at
		/// the tank walls.
		/// </summary>
		private class FishObject : Window
		{
			private float m_impulse;

			public float Impulse { get { return m_impulse; } }

			public FishObject(IWindowController controller, Vector2 position, string spriteName, int split, int step, int colorTint, float impulse)
				: base(controller, ((GameController)controller).CreateSprite(spriteName, position))
			{
				m_impulse = impulse;

				var loc = new Vector2(0, 0);
				Sprite.ColorTint(colorTint);
				for (var i = 0; i < split; i++)
				{
					var window = new WindowObject(this, ((GameController)controller).CreateSprite(spriteName, loc));
					window.Visible = false;
					window.Sprite.ColorTint(colorTint);
					window.Sprite.SetIdleAnimation(AnimationFlags.NoLoop);
					window.Sprite.Frame = i;
					AddChild(window);
					loc.X += step;
				}
			}

			public override bool Update()
			{
				var update = base.Update();

				var anyOutside = false;
				foreach (var child in Children)
				{
					// A strip shows only inside 31 to 1899; dividing by the layer's scale converts
					// that range to layer units, e.g. 62 to 3798 in layer 0 at scale 0.5.
					child.Visible = Position.X + child.Position.X > 31 / Parent.Scale &&
						Position.X + child.Position.X < 1899 / Parent.Scale;
					if (!child.Visible)
					{
						anyOutside = true;
					}
				}
				// While any strip is outside, the whole sprite is hidden and only in-bounds strips
				// show; once fully inside, the whole sprite shows and every strip is hidden.
				Visible = !anyOutside;
				if (Visible)
				{
					foreach (var child in Children)
					{
						child.Visible = false;
					}
				}
				return update;
			}
		}
		/// <summary>
		/// A rope built from its base sprite plus segments stacked downward step apart, shown only
		/// as far as the magnet has descended.
		/// </summary>
		private class RopeObject : Window
		{
			private readonly WindowObject m_magnet;

			public RopeObject(IWindowController controller, Vector2 position, string spriteName, int step, int maxLength, WindowObject magnet)
				: base(controller, ((GameController)controller).CreateSprite(spriteName, position))
			{
				m_magnet = magnet;
				var loc = new Vector2(0, step);
				// Segment count is maxLength / step rounded up, minus one for the base sprite: 750
				// / 46 is 16 remainder 14, so 17 - 1 = 16 segments at y 46 to 736.
				var cnt = maxLength / step;
				if (maxLength % step != 0)
					cnt++;
				cnt--;
				for (var i = 0; i < cnt; i++)
				{
					var window = new WindowObject(this, ((GameController)controller).CreateSprite(spriteName, loc));
					window.Visible = false;
					AddChild(window);
					loc.Y += step;
				}
			}

			public void UpdateVisible()
			{
				foreach (var child in Children)
				{
					// A segment shows only while the magnet's Y is greater than the segment's Y,
					// so the rope lengthens and shortens with the magnet.
					child.Visible = m_magnet.Position.Y > child.Position.Y;
				}
			}
		}
		/// <summary>
		/// A bubble animation that fades over the second half of time ms; with interval -1 it plays
		/// once, otherwise it restarts every interval ms.
		/// </summary>
		private class BubbleObject : WindowObject
		{
			private readonly int m_time;
			private readonly int m_interval;
			private long m_start;
			private bool m_fading;

			public BubbleObject(WindowObject parent, SpriteBase sprite, int time, int interval) : base(parent, sprite)
			{
				m_time = time;
				m_interval = interval;

				Restart();
			}

			private void Restart()
			{
				m_fading = false;
				m_start = GameTime.Now;
				Sprite.FadeIn(1);
				Sprite.Frame = 0;
			}

			public override bool Update()
			{
				// E.g. time 2000: fading starts after 1000 ms and lasts 1000 ms.
				if (!m_fading && GameTime.Now - m_start > m_time / 2)
				{
					m_fading = true;
					Sprite.Fade(m_time / 2);
				}
				// A one-shot bubble returns true without calling base.Update once time has passed.
				if (m_interval == -1 && GameTime.Now - m_start > m_time)
				{
					return true;
				}
				if (m_interval != -1 && GameTime.Now - m_start > m_interval)
				{
					Restart();
				}

				return base.Update();
			}
		}

		private Window[] m_layers;

		/// <summary>
		/// Fishes in layers 1 and 2, the only ones CheckGearUnhook tests; m_totalFishes counts all
		/// three layers.
		/// </summary>
		private int m_activeFishes;
		private int m_totalFishes;
		private WindowObject m_magnet;
		private WindowObject m_gear;
		private RopeObject m_rope;
		private WindowObject m_ropeCap;

		/// <summary>
		/// m_magnetMove runs from descent start until the magnet is back at the top; m_drag while a
		/// press begun on the magnet lasts; m_gearHooked while the gear rides the magnet; m_gearWin
		/// once it reached the top, making it collectable and immune to fishes; m_gearShift is
		/// magnet X minus gear X.
		/// </summary>
		private bool m_magnetMove;
		private bool m_drag;
		private bool m_gearHooked;
		private bool m_gearWin;
		private float m_gearShift;

		/// <summary>
		/// Earliest GameTime.Now at which Update may schedule another fish.
		/// </summary>
		private long m_fishDelay;

		public Aquarium(GameController controller, PlayerBase player, Vector2 startPosition)
			: base(controller, controller.CreateSprite("aquarium_back", startPosition), player)
		{
			Visible = false;

			// The three fish layers are added among the scenery: layer 0 before the tank front,
			// layer 1 before the magnet and gear, layer 2 after them.
			m_layers = new Window[3];

			var window = new WindowObject(this, controller.CreateSprite("auqarium_background", new Vector2(34, 7)));
			window.Scale = 2;
			AddChild(window);

			// Each layer is an empty container the size of the main sprite; fish positions inside
			// it are in layer units, which the layer's scale converts to aquarium units.
			m_layers[0] = new Window(controller, new DummySprite(new Vector2(), Sprite.Size));
			m_layers[0].Scale = 0.5f;
			AddChild(m_layers[0]);

			var wnd = new WindowObject(this, controller.CreateSprite("aquarium_back", new Vector2(0, 0)));
			AddChild(wnd);

			var bubI = new BubbleObject(this, controller.CreateSprite("aquarium_bubbles", new Vector2(1617, 560)), 2 * 1000, 10 * 1000);
			bubI.Scale = 0.75f;
			AddChild(bubI);

			m_layers[1] = new Window(controller, new DummySprite(new Vector2(), Sprite.Size));
			m_layers[1].Scale = 0.75f;
			AddChild(m_layers[1]);

			// Magnet, rope and gear exist only until the game is won; Touch returns early on
			// aquarium_win and Update skips them when m_rope is null.
			if (!Player.Data.ContainsKey("aquarium_win"))
			{
				m_magnet = new WindowObject(this, controller.CreateSprite("aquarium_magnet", new Vector2(950, 15)));
				m_magnet.Sprite.PivotShift = new Vector2(0.48f, 0);
				// Before the magnet item is used only the rope cap shows; PutMagnet swaps the two.
				m_magnet.Visible = Player.Data.ContainsKey("aquarium_magnet_put");

				m_gear = new WindowObject(this, controller.CreateSprite("aquarium_gear", new Vector2(Utils.GetRandomInt(400, 1600), 985)));
				m_gear.Sprite.PivotShift = new Vector2(0.5f, 0.5f);

				m_rope = new RopeObject(controller, new Vector2(950, 6), "aquarium_rope", 46, 750, m_magnet);
				AddChild(m_rope);

				m_ropeCap = new WindowObject(this, controller.CreateSprite("aquarium_rope_cap", new Vector2(953, 13)));
				m_ropeCap.Sprite.PivotShift = new Vector2(0.5f, 0.0f);
				m_ropeCap.Visible = !Player.Data.ContainsKey("aquarium_magnet_put");
				AddChild(m_ropeCap);
				AddChild(m_magnet);
				AddChild(m_gear);
			}

			var cap = new WindowObject(this, controller.CreateSprite("aquarium_cap_4", new Vector2(27, 636)));
			AddChild(cap);

			cap = new WindowObject(this, controller.CreateSprite("aquarium_cap_3", new Vector2(1189, 627)));
			AddChild(cap);

			var bub = new BubbleObject(this, controller.CreateSprite("aquarium_bubbles", new Vector2(600, 810)), 1 * 1000, 8000);
			AddChild(bub);

			m_layers[2] = new Window(controller, new DummySprite(new Vector2(), Sprite.Size));
			AddChild(m_layers[2]);

			cap = new WindowObject(this, controller.CreateSprite("aquarium_left_cap_1", new Vector2(31, 60)));
			AddChild(cap);

			cap = new WindowObject(this, controller.CreateSprite("aquarium_left_cap_2", new Vector2(31, 917)));
			AddChild(cap);

			cap = new WindowObject(this, controller.CreateSprite("aquarium_right_cap_1", new Vector2(1879, 61)));
			AddChild(cap);

			cap = new WindowObject(this, controller.CreateSprite("aquarium_right_cap_2", new Vector2(1879, 935)));
			AddChild(cap);

			cap = new WindowObject(this, controller.CreateSprite("aquarium_cap_1", new Vector2(680, 1009)));
			AddChild(cap);

			cap = new WindowObject(this, controller.CreateSprite("aquarium_cap_2", new Vector2(971, 988)));
			AddChild(cap);

			GameSound.PlaySound("aquarium");
		}

		/// <summary>
		/// Spawns one fish at y = row * 50 in layer units that crosses the tank in time ms, then
		/// removes itself.
		/// </summary>
		private void StartFish(int fishId, int layer, int row, int time)
		{
			// Layer 0 accepts rows up to 15 only.
			if (layer == 0 && row > 15)
				return;

			// Skips the spawn if any fish on this layer is within two rows: for row 8, Y strictly
			// between 300 and 500.
			foreach (var child in m_layers[layer].Children)
			{
				if (child is FishObject)
				{
					if (child.Position.Y > (row - 2) * 50)
						if (child.Position.Y < (row + 2) * 50)
							return;
				}
			}

			float startPos, endPos;
			// Ids 5 to 9 swim from X 1880 to just past the left edge; ids 0 to 4 the other way.
			if (fishId >= 5)
			{
				endPos = -s_fishesSize[fishId];
				startPos = 1880;
			}
			else
			{
				startPos = -s_fishesSize[fishId];
				endPos = 1880;
			}

			int colorTint = 0xFFFFFF;
			if (layer == 1)
			{
				colorTint = 0xDDDDEE;
			}

			// X is divided by the layer scale so screen position matches; Impulse is signed speed
			// per ms, e.g. id 0 over 10000 ms: (1880 + 360) / 10000 = 0.224.
			var fish = new FishObject(Controller, new Vector2(startPos / m_layers[layer].Scale, row * 50),
				s_fishes[fishId], s_fishesSplit[fishId], s_fishesSize[fishId] / s_fishesSplit[fishId], colorTint,
				(endPos - startPos) / time);
			m_layers[layer].AddChild(fish);
			m_totalFishes++;
			// Counts go up here and back down in the Move callback when the fish reaches the far
			// side.
			if (layer != 0)
			{
				m_activeFishes++;
			}
			fish.Move(new Vector2(endPos / m_layers[layer].Scale, row * 50), time, () =>
				{
					fish.Remove();
					m_totalFishes--;
					if (layer != 0)
					{
						m_activeFishes--;
					}
				});
		}

		public override bool Update()
		{
			var update = base.Update();

			// At most one spawn per 500 ms while fewer than 8 fishes exist; the counters change
			// only when StartFish gets past its early returns, so a skipped spawn just waits for
			// the next slot.
			if (m_totalFishes < 8 && m_fishDelay < GameTime.Now)
			{
				// Layer 0 becomes eligible only once 4 or more fishes are in the near layers; the
				// minimum crossing time rises 5000 per layer, e.g. layer 2 gets 13000 up to 15000
				// ms.
				var layer = Utils.GetRandomInt(m_activeFishes >= 4 ? 0 : 1, m_layers.Length);
				((GameController)Controller).AddAction(new SimpleAction(() =>
					{
						StartFish(Utils.GetRandomInt(0, s_fishes.Length), layer,
							Utils.GetRandomInt(2, 18), Utils.GetRandomInt(layer * 5000 + 3000, 15000));
					}, 1));

				m_fishDelay = GameTime.Now + 500;
			}

			if (m_rope != null)
			{
				m_rope.UpdateVisible();

				FishObject fish;
				// A knocked gear falls back to the floor and must be hooked again.
				if (CheckGearUnhook(out fish))
				{
					m_gearHooked = false;

					// Lands 500 ms of the fish's travel away, clamped to 200..1680: gear at (900,
					// 205) with impulse 0.224 lands at 1012, about 788 units away, so 1576 ms and
					// a turn of 157.6.
					var targetX = m_gear.Position.X + fish.Impulse * 500;
					if (targetX < 200)
						targetX = 200;
					if (targetX > 1680)
						targetX = 1680;
					var target = new Vector2(targetX, 985);
					var distance = target.Distance(m_gear.Position);
					var duration = (int)(distance / s_gearDropSpeed);
					m_gear.Move(target, duration, () =>
						{
							CreateBubbles(target);
						});
					m_gear.Rotate(m_gear.Rotation + s_gearRotateSpeed * Math.Sign(fish.Impulse) * duration, duration, null);
					GameSound.PlaySound("error");
				}
			}

			return update;
		}

		/// <summary>
		/// Finds the first near-layer fish whose center, scaled into aquarium units by its layer,
		/// lies within 200 of the gear; tested only while hooked and not yet won.
		/// </summary>
		private bool CheckGearUnhook(out FishObject fish)
		{
			fish = null;
			if (!m_gearHooked || m_gearWin)
				return false;

			var gearPos = m_gear.Position;
			for (var l = 1; l < 3; l++)
			{
				foreach (var child in m_layers[l].Children)
				{
					if (child is FishObject)
					{
						var center = new Vector2(child.Position.X + child.Sprite.Size.X / 2, child.Position.Y + child.Sprite.Size.Y / 2);
						center *= child.Parent.Scale;
						if (center.Distance(gearPos) < 200)
						{
							fish = (FishObject)child;
							return true;
						}
					}
				}
			}

			return false;
		}

		public override void Remove()
		{
			GameSound.StopSound("aquarium");
			base.Remove();
			foreach (var layer in m_layers)
			{
				foreach (var layerChild in layer.Children)
				{
					if (layerChild is FishObject)
					{
						layerChild.Visible = false;
						foreach (var child in layerChild.Children)
						{
							child.Visible = false;
						}
					}
				}
			}
		}

		/// <summary>
		/// Order matters: won ignores touches; with no magnet yet only the magnet item installs it;
		/// any held item is ignored; a won gear is collected by tapping it; otherwise a press
		/// starts a drag, a release drops the magnet and moves slide it.
		/// </summary>
		public override bool Touch(float x, float y, bool press, bool unpress, int pointer)
		{
			if (base.Touch(x, y, press, unpress, pointer))
				return true;

			if (Player.Data.ContainsKey("aquarium_win"))
				return false;

			if (!Player.Data.ContainsKey("aquarium_magnet_put"))
			{
				if (Player.CurrentItem == "item_magnet")
				{
					if (unpress)
					{
						if (m_magnet.Sprite.HitTest(x, y) || m_ropeCap.Sprite.HitTest(x, y))
						{
							PutMagnet();
						}
					}
				}
				return false;
			}

			if (Player.CurrentItem != null)
				return false;

			// Any touch ends a drag once the gear is won.
			if (m_gearWin)
			{
				m_drag = false;
				if (m_gear.Sprite.HitTest(x, y))
				{
					CompleteGame(x, y);
				}
				return false;
			}

			if (!m_drag)
			{
				// While the magnet is travelling, a press anywhere starts a drag, so it can still
				// be steered sideways.
				if ((!m_magnetMove && m_magnet.Sprite.HitTest(x, y)) || m_magnetMove)
				{
					if (press)
					{
						m_drag = true;
						return true;
					}
				}
				return false;
			}

			if (unpress)
			{
				// A release starts a descent only from rest; during a trip it just ends the drag.
				if (!m_magnetMove)
				{
					StartMagnetMove();
				}
				m_drag = false;
				return true;
			}

			// Touch X converted to aquarium units and clamped to 120..1800; the rope and a hooked
			// gear follow, the gear keeping its offset.
			var posX = (x - Position.X) / Scale;
			if (posX < 120)
				posX = 120;
			if (posX > 1800)
				posX = 1800;
			m_magnet.Position = new Vector2(posX, m_magnet.Position.Y);
			m_rope.Position = new Vector2(posX, m_rope.Position.Y);
			if (m_gearHooked)
			{
				m_gear.Position = new Vector2(posX - m_gearShift, m_gear.Position.Y);
			}

			return true;
		}

		/// <summary>
		/// m_gear is null afterwards; CheckGearUnhook still returns before reading it because
		/// m_gearWin stays set.
		/// </summary>
		private void CompleteGame(float x, float y)
		{
			Player.Data["aquarium_win"] = true;
			m_gear.Visible = false;
			m_gear.Remove();
			m_gear = null;
			Player.AddItem("item_gear", x, y);
		}

		private void PutMagnet()
		{
			Player.RemoveItem("item_magnet");
			Player.Data["aquarium_magnet_put"] = true;
			m_ropeCap.Visible = false;
			m_magnet.Visible = true;
			GameSound.PlaySound("set");
		}

		private void StartMagnetMove()
		{
			m_magnetMove = true;
			m_magnet.Move(new Vector2(m_magnet.Position.X, 790), s_magnetDownDuration, StartMagnetReturn);
			GameSound.PlaySound("magnet_water");
		}

		/// <summary>
		/// Runs when the magnet reaches the bottom: starts the rise, then hooks the gear if it lies
		/// within 100 of a point 110 below the magnet.
		/// </summary>
		private void StartMagnetReturn()
		{
			m_magnet.Move(new Vector2(m_magnet.Position.X, 20), s_magnetUpDuration, EndMagnetReturn);
			m_gearShift = m_magnet.Position.X - m_gear.Position.X;
			if (m_gear.Position.Distance(m_magnet.Position + new Vector2(0, 110)) < 100)
			{
				m_gearHooked = true;
				CreateBubbles(m_gear.Position);
				// The offset is clamped to 70 either way and the gear snaps under the magnet, e.g.
				// magnet X 950, gear X 1040: shift -90 becomes -70, so the gear moves to 1020.
				if (Math.Abs(m_gearShift) > 70)
				{
					m_gearShift = Math.Sign(m_gearShift) * Math.Min(Math.Abs(m_gearShift), 70);
					m_gear.Position = new Vector2(m_magnet.Position.X - m_gearShift, m_gear.Position.Y);
				}
				// The gear rises to 205 in the magnet's rise time, so both arrive together.
				m_gear.Move(new Vector2(m_gear.Position.X, 205), s_magnetUpDuration);
				GameSound.PlaySound("magnet_gear");
			}
		}

		private void CreateBubbles(Vector2 pos)
		{
			var bub = new BubbleObject(this, ((GameController)Controller).CreateSprite("aquarium_bubbles", pos), 2 * 1000, -1);
			AddChild(bub);
		}

		private void EndMagnetReturn()
		{
			// Snaps to the resting Y 15 set in the constructor, not the move target 20.
			m_magnet.Position = new Vector2(m_magnet.Position.X, 15);
			m_magnetMove = false;
			if (m_gearHooked)
			{
				// A gear still hooked at the top is won; the next tap on it collects it.
				m_gearWin = true;
				GameSound.PlaySound("set");
			}
		}

	}
}
