using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using weldetro;
using Xunit;
using Xunit.Abstractions;

namespace Weldetro.Tests
{
	public class ZzProbe
	{
		readonly ITestOutputHelper o;
		public ZzProbe(ITestOutputHelper o) { this.o = o; Booted.For(GetType()); }

		void Pick(string n)
		{
			ApplicationManager a = Booted.app;
			UIManager.instance.startMenu.OnClickModels();
			FrameLoop.Step();
			ModelHangerDialog hangar = UIManager.instance.modelHanger;
			var models = (ModelHangerPanel)Boot.Field(hangar, "m_ModelSelectPanel").GetValue(hangar);
			var icons = (System.Collections.Generic.List<ModelIcon>)Boot.Field(models, "m_ModelIcons").GetValue(models);
			icons[0].ClickIcon();
			var name = (InputField)Boot.Field(hangar, "m_ModelNameText").GetValue(hangar);
			name.text = n;
			o.WriteLine("dialogs " + string.Join(",", UIManager.instance.unityDialogs.Keys) + " sel " + UIManager.instance.componentSelector.dialog.visible);
			hangar.ClickSelectModelWB();
			var sel = UIManager.instance.componentSelector;
			string last = "";
			for (int i = 0; i < 400; i++)
			{
				string s = "sel " + sel.gameObject.activeSelf + " vis " + sel.dialog.visible + " hangar " + hangar.gameObject.activeSelf + " text " + ((Text)Boot.Field(sel, "m_ModelText").GetValue(sel)).text + " cfg " + a.modelConfigId + " ml " + LoadingManager.instance.modelLoadingState + " wb " + UIStateManager.instance.workbenchState + " load " + UIManager.instance.loadingScreen.visible;
				if (s != last) o.WriteLine(i + ": " + s);
				last = s;
				FrameLoop.Step();
			}
		}

		[Fact]
		public void Probe()
		{
			Pick("One");
			Pick("Two");
		}
	}
}
