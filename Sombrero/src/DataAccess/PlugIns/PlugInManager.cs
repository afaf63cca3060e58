using System;
using System.Collections;
using System.IO;
using System.Reflection;

using Sombrero.PlugIn;
using Sombrero.BusinessLogic;

namespace Sombrero.DataAccess.PlugIns
{
	/// <summary>
	/// Loads the plug-ins from the assemblies in the PlugIns folder beside the program.
	/// </summary>
	public class PlugInManager
	{
		/// <summary>
		/// 
		/// </summary>
		private static PlugInManager instance;
		/// <summary>
		/// 
		/// </summary>
		private IPlugIn[] plugIns;

		/// <summary>
		/// 
		/// </summary>
		private PlugInManager ()
		{
			this.plugIns = null;
		}

		/// <summary>
		/// 
		/// </summary>
		public static PlugInManager Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new PlugInManager ();
				}
				return instance;
			}
		}

		/// <summary>
		/// One instance of each public, non-abstract IPlugIn class, each given the
		/// application context. Loaded on first access.
		/// </summary>
		public IPlugIn[] PlugIns
		{
			get
			{
				if (plugIns == null)
				{
					plugIns = LoadPlugIns (Path.Combine (AppDomain.CurrentDomain.BaseDirectory, "PlugIns"));
				}
				return plugIns;
			}
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="folder"></param>
		/// <returns></returns>
		private IPlugIn[] LoadPlugIns (string folder)
		{
			ArrayList list = new ArrayList ();
			if (!Directory.Exists (folder))
			{
				return new IPlugIn [0];
			}
			string[] files = Directory.GetFiles (folder, "*.dll");
			Array.Sort (files);
			foreach (string file in files)
			{
				foreach (Type type in Assembly.LoadFrom (file).GetExportedTypes ())
				{
					if (type.IsClass && !type.IsAbstract && typeof (IPlugIn).IsAssignableFrom (type))
					{
						list.Add (Activator.CreateInstance (type, new object[] { ApplicationContext.Instance }));
					}
				}
			}
			return (IPlugIn[])list.ToArray (typeof (IPlugIn));
		}
	}
}
