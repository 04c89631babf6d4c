using System.Drawing.Imaging;
using System.Reflection;
using N_88Grph;

// Windows Forms and libgdiplus under Mono are not safe for forms made on several threads at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace N_88Grph.Tests;

/// <summary>Pictures the tests make themselves, and reflection onto Form1's private parts.</summary>
static class TestKit
{
	const BindingFlags All = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance;

	/// <summary>A photo-like picture: two gradients, a disc and a little noise.</summary>
	public static Bitmap Photo(int w, int h, int seed = 1)
	{
		var rnd = new Random(seed);
		var bmp = new Bitmap(w, h, PixelFormat.Format32bppArgb);
		for (int y = 0; y < h; y++)
		{
			for (int x = 0; x < w; x++)
			{
				int r = x * 255 / w, g = y * 255 / h, b = 255 - (x + y) * 255 / (w + h);
				int dx = x - w / 2, dy = y - h / 2;
				if (dx * dx + dy * dy < w * h / 16) { r = 255 - r; b = 255 - g; }
				int n = rnd.Next(-12, 13);
				bmp.SetPixel(x, y, Color.FromArgb(Clamp(r + n), Clamp(g + n), Clamp(b + n)));
			}
		}
		return bmp;
	}

	static int Clamp(int v) => v < 0 ? 0 : v > 255 ? 255 : v;

	public static string TempDir()
	{
		string dir = Path.Combine(Path.GetTempPath(), "n88g_" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dir);
		return dir;
	}

	public static string SavePhoto(string dir, string name, int w = 320, int h = 200, int seed = 1)
	{
		string path = Path.Combine(dir, name);
		using var bmp = Photo(w, h, seed);
		bmp.Save(path, ImageFormat.Png);
		return path;
	}

	/// <summary>A picture file's size and the colours of its box (x0, y0)-(x1, y1), in sixteenths of the size.</summary>
	public static (int w, int h, int[] px) Read(string path, int x0 = 0, int y0 = 0, int x1 = 16, int y1 = 16)
	{
		using var bmp = new Bitmap(path);
		var px = from y in Enumerable.Range(bmp.Height * y0 / 16, bmp.Height * (y1 - y0) / 16)
				 from x in Enumerable.Range(bmp.Width * x0 / 16, bmp.Width * (x1 - x0) / 16)
				 select bmp.GetPixel(x, y).ToArgb() & 0xFFFFFF;
		return (bmp.Width, bmp.Height, px.ToArray());
	}

	public static T Field<T>(object obj, string name) => (T)obj.GetType().GetField(name, All).GetValue(obj);

	/// <summary>Calls a Form1 member by name, picking the overload by argument count and types.</summary>
	public static object Call(object target, string name, params object[] args)
	{
		var type = target as Type ?? target.GetType();
		var m = type.GetMethods(All).Single(x => x.Name == name && Fits(x.GetParameters(), args));
		try { return m.Invoke(target is Type ? null : target, args); }
		catch (TargetInvocationException e) { throw e.InnerException; }
	}

	static bool Fits(ParameterInfo[] ps, object[] args) =>
		ps.Length == args.Length && ps.Zip(args, (p, a) => a == null || p.ParameterType.IsInstanceOfType(a)
			|| (p.ParameterType.IsByRef && p.ParameterType.GetElementType().IsInstanceOfType(a))).All(ok => ok);

	/// <summary>Closes any message box that the code under test opens, and tells what it said.</summary>
	public static List<string> AutoCloseMessages(Form owner)
	{
		var said = new List<string>();
		var timer = new System.Windows.Forms.Timer { Interval = 50 };
		timer.Tick += (_, _) =>
		{
			foreach (Form f in Application.OpenForms.Cast<Form>().ToArray())
			{
				if (f != owner && f.Modal)
				{
					said.Add(string.Join(" ", f.Controls.Cast<Control>().Select(c => c.Text)));
					f.Close();
				}
			}
		};
		timer.Start();
		owner.Disposed += (_, _) => timer.Dispose();
		return said;
	}
}
