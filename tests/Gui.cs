using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace Sombrero.Tests
{
	/// <summary>
	/// Drives the program's own forms as a user would: their handlers and controls, and modal
	/// dialogs answered while they are open.
	/// </summary>
	internal static class Gui
	{
		/// <summary>A private field of the owner or of one of its base classes.</summary>
		internal static T Field<T>(object owner, string name)
		{
			for (Type type = owner.GetType(); ; type = type.BaseType)
			{
				FieldInfo field = type.GetField(name, BindingFlags.NonPublic | BindingFlags.Instance);
				if (field != null)
					return (T)field.GetValue(owner);
			}
		}

		/// <summary>Calls a form's event handler, as its menu item, button or window does.</summary>
		internal static void Click(object form, string handler, object sender = null, EventArgs e = null)
		{
			form.GetType().GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { sender, e ?? EventArgs.Empty });
		}

		/// <summary>Presses the button with the text among the control's children.</summary>
		internal static void Press(Control parent, string text)
		{
			foreach (Control control in parent.Controls)
			{
				if (control is Button && control.Text == text)
				{
					((Button)control).PerformClick();
					return;
				}
				Press(control, text);
			}
		}

		/// <summary>
		/// Once a form with the title is shown, hands it to answer on this thread; a modal dialog
		/// that the next call opens is answered so.
		/// </summary>
		internal static void Answer(string title, Action<Form> answer)
		{
			System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
			timer.Interval = 50;
			timer.Tick += (sender, e) =>
			{
				Form form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && f.Text == title);
				if (form != null)
				{
					timer.Dispose();
					answer(form);
				}
			};
			timer.Start();
		}

		/// <summary>Fills a config dialog's fields in the order of its attributes (null keeps one) and presses OK.</summary>
		internal static void Configure(Form dialog, params string[] values)
		{
			Control[] controls = Field<Control[]>(dialog, "controls");
			for (int i = 0; i < values.Length; i++)
			{
				ComboBox list = controls[i] as ComboBox;
				if (list != null)
					list.SelectedIndex = list.Items.IndexOf(values[i]);
				else if (values[i] != null)
					controls[i].Text = values[i];
			}
			Press(dialog, "OK");
		}

		/// <summary>Sends a key to the control as the message loop does: the forms see it before the control.</summary>
		internal static void Key(Control control, Keys key)
		{
			Message message = Message.Create(control.Handle, 0x100, (IntPtr)key, IntPtr.Zero);
			control.PreProcessMessage(ref message);
		}

		/// <summary>Types the text over a grid cell's value and moves to another row, which commits the edit.</summary>
		internal static void Type(DataGrid grid, int row, int column, string text)
		{
			grid.CurrentCell = new DataGridCell(row, column);
			TextBox box = grid.Controls.OfType<TextBox>().First(t => t.Visible);
			box.SelectAll();
			MethodInfo wndProc = typeof(TextBox).GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance);
			foreach (char c in text)
				wndProc.Invoke(box, new object[] { Message.Create(box.Handle, 0x102, (IntPtr)c, IntPtr.Zero) });
			grid.CurrentCell = new DataGridCell(row + 1, column);
		}

		/// <summary>Handles this thread's window messages until done holds; false after 30 s.</summary>
		internal static bool Pump(Func<bool> done)
		{
			for (int i = 0; i < 3000 && !done(); i++)
			{
				Application.DoEvents();
				Thread.Sleep(10);
			}
			return done();
		}
	}
}
