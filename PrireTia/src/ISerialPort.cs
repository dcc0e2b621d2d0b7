/*
 * Abstracts the serial line ChduDriver uses for reading, writing, settings and timeouts;
 * ChduDriver applies settings with force true before opening and false when changing speed.
 */
using System;
using System.IO.Ports;

internal interface ISerialPort : IDisposable
{
    int Read(byte[] buffer, int offset, int count);
    void Write(byte[] buffer, int offset, int count);
    void Configure(int baudRate, Parity parity, int dataBits, StopBits stopBits, Handshake handshake);
    void Open();
    void Flush();
    SerialPortSettings GetSettings();
    void ApplySettings(SerialPortSettings settings, bool force);
    void SetRequestToSend(bool enabled);
    void Close();
    int GetInputCount();
    int GetOutputCount();
    int ReadTimeout { get; set; }
    int WriteTimeout { get; set; }
}
