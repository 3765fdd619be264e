/*
 * A command-line demo that takes a token, a voucher reference and an amount, then makes each
 * service call once, in a fixed order, on one SBCommunicationService instance. Every call goes
 * through Run, which prints either the result or the exception message, so one failing call does
 * not stop the calls after it. The voucher is read, reserved and released, burned, read again so
 * its info can be set beside the first read, and disabled last. Describe turns a voucher reply
 * into one line.
 */
using System;
using System.Globalization;
using RalleTor.BravoTia.Model;
using RalleTor.BravoTia.Service;

namespace RalleTor.Example
{
    /// <summary>
    /// Calls each job of SBCommunicationService once, at the address that App.config sets.
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            // With fewer than three arguments no call is made and the exit code is 1. Arguments
            // after the third are ignored.
            if (args.Length < 3)
            {
                Console.WriteLine("usage: Example.exe TOKEN REFERENCE AMOUNT");
                return 1;
            }
            string token = args[0];
            string reference = args[1];
            // The invariant culture makes "30.5" mean thirty and a half on any machine. Text that
            // is not a number throws FormatException here, before any call, and nothing catches
            // it.
            float amount = float.Parse(args[2], CultureInfo.InvariantCulture);

            var service = new SBCommunicationService();
            Run("version", () => service.GetVersionInfo());
            Run("token valid", () => service.CheckToken(token));
            Run("voucher info", () => Describe(service.GetVoucherInfo(token, reference)));
            Run("reserve", () => service.ReserveAVoucher(token, reference));
            Run("cancel reservation", () => service.CancelAVoucherReservation(token, reference));
            Run("burn " + args[2], () => service.BurnAVoucher(token, reference, amount));
            Run("voucher info", () => Describe(service.GetVoucherInfo(token, reference)));
            Run("disable", () => service.DisableAVoucher(token, reference));
            // The exit code is 0 even when calls failed, because Run catches their exceptions.
            return 0;
        }

        static void Run(string name, Func<object> call)
        {
            try
            {
                // call() runs inside the try, so exceptions from the service call and from
                // Describe are both reported. A bool result prints through its ToString as True or
                // False.
                Console.WriteLine(name + ": " + call());
            }
            catch (Exception e)
            {
                Console.WriteLine(name + " failed: " + e.Message);
            }
        }

        static string Describe(GetVoucherInfoResponse voucher)
        {
            // A null reply prints as "no reply", so the interpolation below never dereferences
            // null.
            if (voucher == null)
                return "no reply";
            string text = $"#{voucher.id} {voucher.reference} \"{voucher.title}\", status {voucher.status}, reserved {voucher.reserved}, unused amount {voucher.unusedAmount}";
            // Currency may be null, so its code and symbol are added only when it is present.
            return text + (voucher.currency != null ? $" {voucher.currency.code} ({voucher.currency.symbol})" : ", no currency");
        }
    }
}
