using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using MagRes;

namespace CalsaLix
{
    /// <summary>
    /// Loads the feature pages from the module DLLs beside the program, one page a module.
    /// </summary>
    public class ModuleManager
    {
        private readonly Dictionary<ModuleName, MagUserControlBase> modules = new Dictionary<ModuleName, MagUserControlBase>();
        private readonly string moduleDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

        /// <summary>
        /// The module's page, loaded on the first call; null when its DLL can't be loaded.
        /// </summary>
        public MagUserControlBase LoadModule(ModuleName module)
        {
            MagUserControlBase page = GetModule(module);
            if (page == null)
            {
                page = CreatePage(module);
                if (page != null)
                    modules[module] = page;
            }
            return page;
        }

        /// <summary>
        /// The page already loaded, or null.
        /// </summary>
        public MagUserControlBase GetModule(ModuleName module)
        {
            MagUserControlBase page;
            modules.TryGetValue(module, out page);
            return page;
        }

        public void RemoveModule(ModuleName module)
        {
            modules.Remove(module);
        }

        /// <summary>
        /// Loads a new page from the module's DLL, which an update may have replaced.
        /// </summary>
        public MagUserControlBase ReloadModule(ModuleName module)
        {
            RemoveModule(module);
            return LoadModule(module);
        }

        public string GetModuleDllName(ModuleName module)
        {
            return module + ".dll";
        }

        /// <summary>
        /// The file description of the module's DLL, the title of its update.
        /// </summary>
        public string GetModuleFullName(ModuleName module)
        {
            return FileVersionInfo.GetVersionInfo(Path.Combine(moduleDir, GetModuleDllName(module))).FileDescription;
        }

        private MagUserControlBase CreatePage(ModuleName module)
        {
            try
            {
                // Loaded from the bytes, so the file is not locked and a reload reads a new file.
                Assembly assembly = Assembly.Load(File.ReadAllBytes(Path.Combine(moduleDir, GetModuleDllName(module))));
                Type pageType = assembly.GetExportedTypes().First(t => !t.IsAbstract && typeof(MagUserControlBase).IsAssignableFrom(t));
                return (MagUserControlBase)Activator.CreateInstance(pageType);
            }
            catch (Exception ex)
            {
                MagLogger.LOG_ERR("Module " + module + " could not be loaded: " + ex.Message);
                return null;
            }
        }
    }
}
