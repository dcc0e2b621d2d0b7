/* Stand-in for the time server (NTP, pool.ntp.org UDP 123) that PrireTiaAPI's NetworkTime asks,
   which can't be had. Usage: timeserver <port>. Listens on 127.0.0.1:<port> (UDP), prints
   "ready <port>", and answers each NTP client request (48 bytes or more, mode 3) with a server
   reply (mode 4) carrying this machine's clock as receive and transmit time and the client's
   transmit time as originate time; after each it prints "served <unix seconds>". Packets that
   are not client requests get no answer and print "ignored <length>". */
#define _DEFAULT_SOURCE
#include <arpa/inet.h>
#include <netinet/in.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/socket.h>
#include <sys/time.h>
#include <unistd.h>

#define NTP_UNIX_OFFSET 2208988800UL /* seconds from 1900 to 1970 */

static void put_time(unsigned char *p, const struct timeval *tv)
{
    uint32_t sec = htonl((uint32_t)(tv->tv_sec + NTP_UNIX_OFFSET));
    uint32_t frac = htonl((uint32_t)(((uint64_t)tv->tv_usec << 32) / 1000000));
    memcpy(p, &sec, 4);
    memcpy(p + 4, &frac, 4);
}

int main(int argc, char **argv)
{
    if (argc < 2) {
        fprintf(stderr, "usage: timeserver <port>\n");
        return 2;
    }
    int fd = socket(AF_INET, SOCK_DGRAM, 0);
    struct sockaddr_in addr;
    memset(&addr, 0, sizeof addr);
    addr.sin_family = AF_INET;
    addr.sin_port = htons((uint16_t)atoi(argv[1]));
    addr.sin_addr.s_addr = htonl(INADDR_LOOPBACK);
    if (fd < 0 || bind(fd, (struct sockaddr *)&addr, sizeof addr) != 0) {
        perror("bind");
        return 1;
    }
    printf("ready %s\n", argv[1]);
    fflush(stdout);
    for (;;) {
        unsigned char pkt[512];
        struct sockaddr_in from;
        socklen_t fromlen = sizeof from;
        ssize_t n = recvfrom(fd, pkt, sizeof pkt, 0, (struct sockaddr *)&from, &fromlen);
        if (n < 0)
            continue;
        if (n < 48 || (pkt[0] & 7) != 3) {
            printf("ignored %ld\n", (long)n);
            fflush(stdout);
            continue;
        }
        struct timeval now;
        gettimeofday(&now, NULL);
        unsigned char reply[48];
        memset(reply, 0, sizeof reply);
        reply[0] = (unsigned char)((pkt[0] & 0x38) | 4); /* LI 0, client's version, mode 4 */
        reply[1] = 1;                                     /* stratum 1: its own clock */
        reply[2] = pkt[2];                                /* poll */
        reply[3] = (unsigned char)-20;                    /* precision about a microsecond */
        memcpy(reply + 12, "LOCL", 4);                    /* reference id */
        put_time(reply + 16, &now);                       /* reference time */
        memcpy(reply + 24, pkt + 40, 8);                  /* originate = client's transmit */
        put_time(reply + 32, &now);                       /* receive */
        gettimeofday(&now, NULL);
        put_time(reply + 40, &now);                       /* transmit */
        sendto(fd, reply, sizeof reply, 0, (struct sockaddr *)&from, fromlen);
        printf("served %ld\n", (long)now.tv_sec);
        fflush(stdout);
    }
}
