/*
 * Wraps one payment terminal backend, chosen by model when constructed, behind a fixed set of card
 * operations. Each public operation casts the stored backend to ITerminalOperations, forwards the
 * call, and turns any exception into a TerminalResult of type Exception whose message is a fixed
 * Slovak text plus the exception message. Callers therefore get results instead of exceptions. Out
 * parameters are set to defaults before forwarding. Dispose releases the backend once, and
 * afterwards the null backend makes every operation return an Exception result.
 */
using FiscalBatchProcessing;
using Receipts;
using System;
using System.IO.Ports;
using System.Windows.Forms;

namespace FiscalPrinter
{
    internal class TerminalAdapter : IDisposable
    {
        /// <summary>
        /// Contract each backend implements; Subtotal and DailyClosure report payment and refund
        /// counts and totals through out parameters.
        /// </summary>
        public interface ITerminalOperations
        {
            TerminalResult TestConnection(string host);
            TerminalResult Payment(string host, decimal amount, out string response);
            TerminalResult Reversal(string host, decimal amount, string reference);
            TerminalResult Refund(string host, decimal amount);
            TerminalResult Subtotal(string host, out int paymentCount, out decimal paymentTotal, out int refundCount, out decimal refundTotal);
            TerminalResult DailyClosure(string host, out int paymentCount, out decimal paymentTotal, out int refundCount, out decimal refundTotal);
        }

        private const byte Stx = 2;
        private const byte Etx = 3;
        private const byte Eot = 4;
        private const byte Enq = 5;
        private const byte Ack = 6;
        private const byte Tab = 9;
        private const byte Lf = 10;
        private const byte Nak = 21;
        private const byte Esc = 27;
        private const byte Gs = 29;
        private const int DefaultPort = 53535;
        private const byte BlockSize = 9;
        private const byte HighNibbleMask = 240;
        private Logger logger;
        /// <summary>
        /// Held as object and cast on every call, so a backend that does not implement
        /// ITerminalOperations surfaces as an Exception result from the operation, not at
        /// construction.
        /// </summary>
        private object terminal;
        private enm_TerminalModel terminalModel;
        private bool disposed;

        public Logger Logger => logger;
        

        /// <summary>
        /// A3Soft gets a TCP client sharing this logger and Test gets a FiscalPrinterDriver; None
        /// and every other model throw NotSupportedException, so an adapter never exists without a
        /// backend.
        /// </summary>
        public TerminalAdapter(Logger logger, enm_TerminalModel model, string options = "")
        {
            this.logger = logger;
            switch (model)
            {
                case enm_TerminalModel.A3Soft:
                    terminal = new TcpTerminalClient(this.logger);
                    terminalModel = enm_TerminalModel.A3Soft;
                    break;
                case enm_TerminalModel.Test:
                    terminal = new FiscalPrinterDriver();
                    terminalModel = enm_TerminalModel.Test;
                    break;
                default:
                    terminal = null;
                    terminalModel = enm_TerminalModel.None;
                    throw new NotSupportedException();
            }
        }
        
        public enm_TerminalModel TerminalModel => terminalModel;

        /// <summary>
        /// Checks that the terminal at host answers; failures, including a released backend, come
        /// back as an Exception result.
        /// </summary>
        public TerminalResult TestConnection(string host)
        {
            try
            {
                return ((ITerminalOperations)terminal).TestConnection(host);
            }
            catch (Exception ex)
            {
                return new TerminalResult(eErrorTypes.Exception, "Zlyhal test komunikácie s platobným terminálom ! " + ex.Message);
            }
        }

        public TerminalResult Payment(string host, decimal amount, out string response)
        {
            // Preset so the caller receives an empty string if the backend throws before assigning
            // it.
            response = string.Empty;
            try
            {
                return ((ITerminalOperations)terminal).Payment(host, amount, out response);
            }
            catch (Exception ex)
            {
                return new TerminalResult(eErrorTypes.Exception, "Zlyhala platba platobnou kartou ! " + ex.Message);
            }
        }

        public TerminalResult Reversal(string host, decimal amount, out string reference)
        {
            reference = string.Empty;
            try
            {
                return ((ITerminalOperations)terminal).Reversal(host, amount, reference);
            }
            catch (Exception ex)
            {
                return new TerminalResult(eErrorTypes.Exception, "Zlyhalo storno platby platobnou kartou ! " + ex.Message);
            }
        }

        public TerminalResult Refund(string host, decimal amount)
        {
            try
            {
                return ((ITerminalOperations)terminal).Refund(host, amount);
            }
            catch (Exception ex)
            {
                return new TerminalResult(eErrorTypes.Exception, "Zlyhalo vrátenie sumy na platobnú kartu ! " + ex.Message);
            }
        }

        public TerminalResult Subtotal(string host, out int paymentCount, out decimal paymentTotal, out int refundCount, out decimal refundTotal)
        {
            // Zeroed first so the counts and totals read as zero when the backend throws.
            paymentCount = 0;
            paymentTotal = 0m;
            refundCount = 0;
            refundTotal = 0m;
            try
            {
                return ((ITerminalOperations)terminal).Subtotal(host,  out paymentCount, out paymentTotal, out refundCount, out refundTotal);
            }
            catch (Exception ex)
            {
                return new TerminalResult(eErrorTypes.Exception, "Zlyhalo vykonanie medzisúčtu na platobnom termináli ! " + ex.Message);
            }
        }

        public TerminalResult DailyClosure(string host, out int paymentCount, out decimal paymentTotal, out int refundCount, out decimal refundTotal)
        {
            // Same defaults as Subtotal, kept if the closure call throws.
            paymentCount = 0;
            paymentTotal = 0m;
            refundCount = 0;
            refundTotal = 0m;
            try
            {
                return ((ITerminalOperations)terminal).DailyClosure(host,  out paymentCount, out paymentTotal, out refundCount, out refundTotal);
            }
            catch (Exception ex)
            {
                return new TerminalResult(eErrorTypes.Exception, "Zlyhalo vykonanie uzávieky na platobnom termináli ! " + ex.Message);
            }
        }

        /// <summary>
        /// The disposed flag makes repeated calls harmless: the backend is disposed at most once,
        /// only if it implements IDisposable, and then dropped.
        /// </summary>
        protected virtual void ReleaseResources(bool disposing)
        {
            if (!disposed && terminal != null)
            {
                if (terminal is IDisposable)
                {
                    ((IDisposable)terminal).Dispose();
                }
                terminal = null;
            }
            // Set even when no backend was held, so later calls skip the release.
            disposed = true;
        }

        public void Dispose()
        {
            ReleaseResources(true);
            GC.SuppressFinalize(this);
        }
    }
}
