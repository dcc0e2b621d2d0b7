/*
 * Stand-in for eKasaEFoxComm.dll, the communication library of the EFox eKasa fiscal printer, as
 * the driver EFoxFiscalPrinter (model EFox_eKasa) calls it: EFoxComm.c built with its eKasa parts.
 */
#define EKASA
#include "../EFoxComm/EFoxComm.c"
