using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using System.Reflection;
using System.IO;

namespace Quarovan.WPFLib.Common
{
    public class AssemblyInfo
    {
        public AssemblyInfo()
        {
        }

        public string GetNameSpace( CreateType type )
        {
            switch(type)
            {
                case CreateType.None:
                    return string.Empty;
                case CreateType.Model:
                    return this.ModelNameSpace;
                case CreateType.ViewModel:
                    return this.ViewModelNameSpace;
                case CreateType.View:
                    return this.ViewNameSpace;
                case CreateType.Control:
                    return this.ControlNameSpace;
                case CreateType.Effect:
                    return this.EffectNameSpace;
                case CreateType.Animation:
                    return this.AnimationNameSpace;
                default:
                    throw new BasicException(
                        BasicErrorCode.ParamaterValueIsNotSupport, type.ToString(), this.GetType());
            }
        }

        public string FileName { get; set; }
        public Assembly TargetAssembly { get; set; }

        public string ModelNameSpace { get; set; }
        public string ViewModelNameSpace { get; set; }
        public string ViewNameSpace { get; set; }
        public string ControlNameSpace { get; set; }
        public string EffectNameSpace { get; set; }
        public string AnimationNameSpace { get; set; }

    }

    public static class AssemblyHandler
    {
        public static readonly int HandlerVersion = AssemblyHandler.CreateVersion(1, 0000);

        public static int CreateVersion( int major, int minor ) 
        {
            return major * 65536 + minor;
        }

        public static Assembly[] GetAssembly(string path, string filter)
        {
            try
            {
                string[] files = null;
                if(string.IsNullOrEmpty(path))
                {
                    files = Directory.GetFiles(Directory.GetCurrentDirectory(), filter);
                }
                else
                {
                    files = Directory.GetFiles(path, filter);
                }
                List<Assembly> assemblies = new List<Assembly>();
                foreach (string file in files)
                {
                    try
                    {
                        Assembly assembly = Assembly.LoadFile(file);
                        assemblies.Add(assembly);
                    }
                    catch
                    {
                        continue;
                    }
                }
                return assemblies.ToArray();
            }
            catch
            {
                return new Assembly[0];
            }
        }

        public static IBasicPlugin[] GetPluginInterface(System.Reflection.Assembly assembly)
        {
            List<IBasicPlugin> result = new List<IBasicPlugin>();
            foreach (Type type in assembly.GetTypes())
            {
                if (type.IsClass && type.IsPublic && !type.IsAbstract && type.GetInterface(typeof(IBasicPlugin).FullName) != null)
                {
                    try
                    {
                        var obj = assembly.CreateInstance(type.FullName) as IBasicPlugin;
                        if (obj != null)
                        {
                            obj.Asm = assembly;
                            result.Add(obj);
                        }
                    }
                    catch
                    {
                        continue;
                    }
                }
            }
            return result.ToArray();
        }

        public static void AutoRegistQuarovanPlugin(IBasicPlugin[] plugins)
        {
            foreach (IBasicPlugin plugin in plugins)
            {
                var obj = plugin as IQuarovanPlugin;
                if (obj != null)
                {
                    AssemblyInfo info = obj.AsmInfo;
                    info.TargetAssembly = obj.Asm;
                    info.FileName = obj.Asm.Location;
                    AssemblyHandler.AppendAddOn(info);
                }
            }
        }

        public static bool AppendAddOn(Assembly assembly)
        {
            lock (_thisLock)
            {
                if (assembly == null)
                {
                    return false;
                }

                _assemblycomponents.Add(new AssemblyInfo()
                {
                    FileName = assembly.Location,
                    TargetAssembly = assembly,

                });

                return true;
            }
        }

        public static bool AppendAddOn(string name)
        {
            lock (_thisLock)
            {
                _assemblycomponents.Add(new AssemblyInfo()
                {
                    FileName = name,
                    TargetAssembly = null,
                });

                return true;
            }
        }

        public static bool AppendAddOn(AssemblyInfo info)
        {
            lock (_thisLock)
            {
                _assemblycomponents.Add(info);

                return true;
            }
        }

        public static bool RemoveAddOn(string name)
        {
            lock (_thisLock)
            {
                AssemblyInfo target = null;
                foreach (AssemblyInfo info in _assemblycomponents)
                {
                    if (info.TargetAssembly != null &&
                        info.TargetAssembly.Location == name)
                    {
                        target = info;
                        break;
                    }
                }
                if (target != null)
                {
                    _assemblycomponents.Remove(target);
                    target.TargetAssembly = null;
                }

                return true;
            }
        }

        public static System.Type GetTypeAssembly( string name, CreateType type, System.Type mytype )
        {
            lock(_thisLock)
            {
                try
                {
                    foreach (AssemblyInfo info in _assemblycomponents)
                    {
                        if (info.TargetAssembly != null)
                        {
                            string sp = info.GetNameSpace(type);
                            string compType = null;
                            if (string.IsNullOrEmpty(sp))
                            {
                                compType = name;
                            }
                            else
                            {
                                compType = sp + "." + name;
                            }
                            Type ret = info.TargetAssembly.GetType(compType);
                            
                            if (ret != null && mytype.IsAssignableFrom(ret))
                                return ret;
                        }
                    }
                }
                catch (CommonException e)
                {
                    e.Report();
                    _assemblycomponents.Clear();
                }
                return null;
            }
        }

        public static System.Type GetTypeAssembly(string name, CreateType type, System.Type mytype, System.Type secondtype)
        {
            lock (_thisLock)
            {
                try
                {
                    foreach (AssemblyInfo info in _assemblycomponents)
                    {
                        if (info.TargetAssembly != null)
                        {
                            string sp = info.GetNameSpace(type);
                            string compType = null;
                            if (string.IsNullOrEmpty(sp))
                            {
                                compType = name;
                            }
                            else
                            {
                                compType = sp + "." + name;
                            }
                            Type ret = info.TargetAssembly.GetType(compType);

                            if (ret != null && secondtype.IsAssignableFrom(ret) && mytype.IsAssignableFrom(ret))
                                return ret;
                        }
                    }
                }
                catch (CommonException e)
                {
                    e.Report();
                    _assemblycomponents.Clear();
                }
                return null;
            }
        }

        public static Stream GetSystemResource(string resourcename)
        {
            foreach (AssemblyInfo info in _assemblycomponents)
            {
                if (info.TargetAssembly != null)
                {
                    Stream ret = info.TargetAssembly.GetManifestResourceStream(resourcename);
                    if (ret != null)
                        return ret;
                }
            }
            return null;
        } 

        public static object CreateInstance(string name)
        {
            object target = null;
 
            Type temp = Type.GetType(name);
            if( temp != null )
            {
                target = Activator.CreateInstance(temp, null);
                if (target != null)
                {
                    return target;
                }
            }
            
            foreach( AssemblyInfo info in _assemblycomponents )
            {
                if (info.TargetAssembly != null)
                {
                    temp = info.TargetAssembly.GetType(name);
                    if (temp != null)
                    {
                        target = Activator.CreateInstance(temp, null);
                        if (target != null)
                        {
                            return target;
                        }
                    }
                }            
            }
            return target;
        }

        public static object CreateInstance(string name, object[] args)
        {
            object target = null;

            Type temp = Type.GetType(name);
            if (temp != null)
            {
                target = Activator.CreateInstance(temp, args);
                if (target != null)
                {
                    return target;
                }
            }

            foreach (AssemblyInfo info in _assemblycomponents)
            {
                if (info.TargetAssembly != null)
                {
                    temp = info.TargetAssembly.GetType(name);
                    if (temp != null)
                    {
                        target = Activator.CreateInstance(temp, args);
                        if (target != null)
                        {
                            return target;
                        }
                    }
                }
            }
            return target;
        }

        static object _thisLock = new object();

        static List<AssemblyInfo> _assemblycomponents = new List<AssemblyInfo>();
    }
}
