using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Logging;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BrisaVio.Tests
{
    // Each test plays through the plug-in as the example loads it; the run is ended and the scene cleared afterwards.
    public abstract class RunFixture : IDisposable
    {
        private readonly int _logMark;

        protected RunFixture()
        {
            Host.Boot();
            _logMark = ManualLogSource.Lines.Count;
        }

        public void Dispose()
        {
            Host.EndRun();
            Host.Pick();
            FrameDriver.ClearScene();
            FrameDriver.Frame();
            Time.timeScale = 1f;
        }

        protected static ENT_Player Start(params string[] ids)
        {
            Host.Pick(ids);
            return Host.StartRun();
        }

        // Log lines written since the test began.
        protected List<string> Log { get { return ManualLogSource.Lines.Skip(_logMark).ToList(); } }

        protected bool Logged(string part) { return Log.Any(l => l.Contains(part)); }

        protected static GameObject Spawn(string prefab, Vector3 position)
        {
            return UnityEngine.Object.Instantiate(CL_AssetManager.GetAssetGameObject(prefab), position, Quaternion.identity);
        }
    }
}
