rule encoded_powershell
{
    condition:
        process_ps_path(/powershell\.exe/) and process_ps_args(/-enc(odedcommand)? /)
}
