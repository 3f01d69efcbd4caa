using System;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace ZalneDex
{
  public static partial class Utils
  {
    /// <summary>
    /// The values index arrays in the callers, so the order stays: NoReply 0, Ok 1, Exception 2,
    /// Unknown 3. NoResult stands for "no ping has run yet".
    /// </summary>
    public enum PingResult
    {
      NoReply,
      Ok,
      Exception,
      Unknown,
      NoResult
    }

    /// <summary>
    /// Sends one echo request and waits up to a second for the reply.
    /// </summary>
    public static PingResult ping(IPAddress ipAddr)
    {
      try
      {
        using (var pinger = new Ping())
        {
          PingReply reply = pinger.Send(ipAddr, 1000);
          return reply.Status == IPStatus.Success ? PingResult.Ok : PingResult.NoReply;
        }
      }
      catch
      {
        return PingResult.Exception;
      }
    }

    /// <summary>
    /// The IPv4 addresses of this Pc, loopback too (the driver stand-in answers at 127.0.0.1); masks
    /// gets the subnet mask of each, at the same index.
    /// </summary>
    public static List<IPAddress> getLocalIPAddresses(out List<IPAddress> masks)
    {
      var addresses = new List<IPAddress>();
      masks = new List<IPAddress>();
      foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces())
      {
        foreach (UnicastIPAddressInformation addr in ni.GetIPProperties().UnicastAddresses)
        {
          if (addr.Address.AddressFamily == AddressFamily.InterNetwork)
          {
            addresses.Add(addr.Address);
            // the loopback net is 127.0.0.0/8, whatever mask its pseudo-interface reports
            masks.Add(IPAddress.IsLoopback(addr.Address) ? new IPAddress(new byte[] { 255, 0, 0, 0 }) : addr.IPv4Mask);
          }
        }
      }
      return addresses;
    }

    /// <summary>
    /// The address with every bit cleared that the mask does not hold, e.g. 192.168.0.10 with
    /// 255.255.255.0 gives 192.168.0.0.
    /// </summary>
    public static IPAddress getNetworkAddress(this IPAddress address, IPAddress mask)
    {
      byte[] addressBytes = address.GetAddressBytes();
      byte[] maskBytes = mask.GetAddressBytes();
      if (addressBytes.Length != maskBytes.Length)
        throw new ArgumentException("IP address and subnet mask differ in length");
      var network = new byte[addressBytes.Length];
      for (int i = 0; i < network.Length; i++)
        network[i] = (byte)(addressBytes[i] & maskBytes[i]);
      return new IPAddress(network);
    }

    /// <summary>
    /// True when both addresses lie in the subnet the mask gives. A missing address or mask, or
    /// one of another family, gives false.
    /// </summary>
    public static bool isInSameSubnet(this IPAddress address2, IPAddress address, IPAddress mask)
    {
      if (address2 == null || address == null || mask == null)
        return false;
      if (address2.AddressFamily != address.AddressFamily || address.AddressFamily != mask.AddressFamily)
        return false;
      return address.getNetworkAddress(mask).Equals(address2.getNetworkAddress(mask));
    }

    /// <summary>
    /// The first local address in the same subnet as the given one, or null.
    /// </summary>
    public static IPAddress getMatchingLocalAddress(this IPAddress address)
    {
      List<IPAddress> localAddrs = getLocalIPAddresses(out List<IPAddress> masks);
      for (int i = 0; i < localAddrs.Count; i++)
      {
        if (address.isInSameSubnet(localAddrs[i], masks[i]))
          return localAddrs[i];
      }
      return null;
    }

    /// <summary>
    /// True for 224.0.0.0 to 239.255.255.255.
    /// </summary>
    public static bool IsIPv4Multicast(this IPAddress address)
    {
      if (address == null || address.AddressFamily != AddressFamily.InterNetwork)
        return false;
      byte first = address.GetAddressBytes()[0];
      return first >= 224 && first <= 239;
    }
  }
}
