/*
 * Stand-in for Windows' Iphlpapi.dll: only SendARP, which MAC.GetMACFromNetworkComputer calls.
 * Mono loads it as libIphlpapi.so for DllImport("Iphlpapi.dll"). It sends no ARP request: it
 * looks the address up among the complete entries of the kernel's neighbour table.
 */
#include <stdio.h>
#include <arpa/inet.h>

#define ATF_COM 0x2
#define ERROR_BAD_NET_NAME 67

/* destIp is the IPv4 address in network byte order; srcIp is not used. */
int SendARP(int destIp, int srcIp, unsigned char *macAddress, int *macAddressLength)
{
    char line[256], ip[64];
    unsigned int type, flags, mac[6];
    struct in_addr addr;
    int found = 0;
    FILE *f = fopen("/proc/net/arp", "r");

    (void)srcIp;
    if (f == NULL)
    {
        return ERROR_BAD_NET_NAME;
    }

    /* The first line is the header. */
    fgets(line, sizeof(line), f);

    while (!found && fgets(line, sizeof(line), f) != NULL)
    {
        if (sscanf(line, "%63s %x %x %x:%x:%x:%x:%x:%x", ip, &type, &flags,
                   &mac[0], &mac[1], &mac[2], &mac[3], &mac[4], &mac[5]) == 9
            && (flags & ATF_COM) && inet_pton(AF_INET, ip, &addr) == 1
            && addr.s_addr == (unsigned int)destIp)
        {
            for (int i = 0; i < 6; i++)
            {
                macAddress[i] = (unsigned char)mac[i];
            }

            *macAddressLength = 6;
            found = 1;
        }
    }

    fclose(f);

    return found ? 0 : ERROR_BAD_NET_NAME;
}
