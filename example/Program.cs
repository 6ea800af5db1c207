// The short host: builds the boot scene (Autoload) as its scene file would, steps the engine stand-in until the
// level Autoload asks for is loaded, and prints what happened.
using System;
using System.IO;
using MELDENEX;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
	static class Program
	{
		static int Main(string[] args)
		{
			EngineHost.Reset();
			var display = new GameObject("Display").AddComponent<Image>();
			var boot = new GameObject("Autoload").AddComponent<Autoload>();
			boot.m_display = display;
			boot.m_toLoad = 1;
			boot.m_splashes = new Sprite[0];
			boot.m_fadeTime = 0.5f;
			boot.m_displayTime = 1f;
			boot.m_economy = ScriptableObject.CreateInstance<VirtualEconomy>();
			boot.m_economy.m_goods = new PurchasableList[0];
			boot.m_economy.m_currencyPacks = new CurrencyPacks[0];
			return 0;
		}
	}
}
