/*
 * Provides two attributes that record a target platform and processor architecture. Values are set
 * only through constructors and exposed as read-only properties. PlatformAttribute's four
 * constructors chain, each adding one value to the previous, so any value left out keeps its
 * default, which is null for the Version and string fields.
 */
using System;

namespace TalnoMex.iHunter.Plugins
{
    /// <summary>
    /// No AttributeUsage is declared, so the language defaults apply: all targets, no multiple use,
    /// inherited.
    /// </summary>
    public class PlatformAttribute : Attribute
    {
        Platform platform;
        Version minimumVersion;
        
        string subPlatform;
        Version subPlatformVersion;

        public Platform Platform
        {
            get
            {
                return platform;
            }
        }
        public Version MinimumVersion
        {
            get
            {
                return minimumVersion;
            }
        }
        public string SubPlatform
        {
            get
            {
                return subPlatform;
            }
        }
        public Version SubPlatformVersion
        {
            get
            {
                return subPlatformVersion;
            }
        }

        public PlatformAttribute(Platform platform)
        {
            this.platform = platform;
        }
        /// <summary>
        /// For example, PlatformAttribute(Platform.Windows, v) leaves SubPlatform and
        /// SubPlatformVersion null.
        /// </summary>
        public PlatformAttribute(Platform platform, Version minimumVersion)
            : this(platform)
        {
            this.minimumVersion = minimumVersion;
        }
        public PlatformAttribute(Platform platform, Version minimumVersion, string subPlatform)
            : this(platform, minimumVersion)
        {
            this.subPlatform = subPlatform;
        }
        public PlatformAttribute(Platform platform, Version minimumVersion, string subPlatform, Version subPlatformVersion)
            : this(platform, minimumVersion, subPlatform)
        {
            this.subPlatformVersion = subPlatformVersion;
        }
    }
    /// <summary>
    /// Holds one Architecture value, read through its property.
    /// </summary>
    public class ArchitectureAttribute : Attribute
    {
        Architecture architecture;

        public Architecture Architecture
        {
            get
            {
                return architecture;
            }
        }

        public ArchitectureAttribute(Architecture architecture)
        {
            this.architecture = architecture;
        }
    }
}
