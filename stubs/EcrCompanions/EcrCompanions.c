/* Stand-in for Comm32.dll, CommTX.dll and POS.dll, the files BatchHost writes beside the program
 * for the Euro model together with ECR.dll. Nothing in the code calls them, so each is this same
 * empty shared library, built under the three names by the BuildNativeStubs target; standing
 * beside the program, they keep BatchHost from writing them. */
