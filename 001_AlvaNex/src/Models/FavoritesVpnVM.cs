using System.Collections.Generic;

namespace AlvaNex.Models
{
    /// <summary>
    /// The user's favourite servers from the account API; a server is a favourite when its ip is
    /// the address of one of the VPNS entries.
    /// </summary>
    public class FavoritesVpnVM
    {
        public List<FavoritesVpn> FavoritesVpns { get; set; }
    }

    public class FavoritesVpn
    {
        public List<VPNS> vpns { get; set; }
    }

    public class VPNS
    {
        public string address { get; set; }
        public string _id { get; set; }
    }
}
