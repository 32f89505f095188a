/*
 * Symbolic-link flags and licence edition levels. File is 0 and sets no bit, so Directory |
 * AllowUnprivilegedCreate equals 3. Each edition carries a Description attribute holding its
 * display label.
 */
using System;

namespace PriviRel.Core.Models
{
	[Flags]
	enum SYMBOLIC_LINK_FLAG
	{
		File = 0,
		Directory = 1,
		AllowUnprivilegedCreate = 2
	}
	public enum FeatureVersionType
    {
        [System.ComponentModel.Description("免费版")]
        Free = 0,
        [System.ComponentModel.Description("企业版")]
        Enterprise = 1,
        [System.ComponentModel.Description("体验版")]
        Trial = 2,
        [System.ComponentModel.Description("高级版")]
        Advanced = 3,
        [System.ComponentModel.Description("已过期")]
        Expired = 4
    }
}
