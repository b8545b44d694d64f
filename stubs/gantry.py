"""门架的替身 (a plain stand-in for a gantry device, not the device itself).

Run by Debian's /usr/bin/python3 with Debian's python3-asyncssh:
    /usr/bin/python3 stubs/gantry.py HOST FOLDER USERNAME PASSWORD
It listens on HOST:22, lets in USERNAME with PASSWORD only, and serves over SFTP
a root in which each day folder FOLDER/yyyyMMdd/*.log stands as /log/yyyyMMdd/,
each .log zipped into its own .zip. Prints "listening" once it accepts logins."""
import asyncio
import os
import shutil
import sys
import tempfile
import zipfile

import asyncssh

host, folder, username, password = sys.argv[1:5]
root = os.path.join(tempfile.gettempdir(), 'gantry-' + host)
shutil.rmtree(root, ignore_errors=True)
for day in os.listdir(folder):
    os.makedirs(os.path.join(root, 'log', day))
    for name in os.listdir(os.path.join(folder, day)):
        if name.endswith('.log'):
            with zipfile.ZipFile(os.path.join(root, 'log', day, name[:-4] + '.zip'), 'w', zipfile.ZIP_DEFLATED) as z:
                z.write(os.path.join(folder, day, name), name)


class Gantry(asyncssh.SSHServer):
    def password_auth_supported(self):
        return True

    def validate_password(self, user, pw):
        return user == username and pw == password


async def main():
    await asyncssh.listen(host, 22, server_factory=Gantry,
                          server_host_keys=[asyncssh.generate_private_key('ssh-ed25519')],
                          sftp_factory=lambda chan: asyncssh.SFTPServer(chan, chroot=root))
    print('listening', flush=True)
    await asyncio.Future()

asyncio.run(main())
