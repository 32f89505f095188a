/*
 * Process-wide singleton, created on first access to Instance through Lazy<Root>, that supplies a
 * machine identifier and holds the application Version. UniqueId prefers the machine GUID from
 * ComputeUtil and otherwise uses a random GUID; either way the value is computed once and kept for
 * the life of the instance.
 */
using Prism.Events;
using PriviRel.Core.Identity;
using PriviRel.Core.Models;
using System;
using System.Windows;

namespace PriviRel.Core
{
    public class Root
    {
        private static readonly Lazy<Root> lazy = new Lazy<Root>(() => new Root());

        public static Root Instance => lazy.Value;

        private string uniqueId;

        protected Root()
        {

        }

        public string UniqueId
        {
            get
            {
                if (string.IsNullOrEmpty(uniqueId))
                {
                    var tmp = VZUtils.ComputeUtil.GetMachineGuid();
                    if(!string.IsNullOrEmpty(tmp))
                    {
                        uniqueId = tmp;
                    }
                    else
                    {
                        // The random GUID is not saved, so it differs on each run of the program.
                        uniqueId = Guid.NewGuid().ToString();
                    }
                }
                return uniqueId;
            }
        }

        public Version Version { get; set; }
    }
}
